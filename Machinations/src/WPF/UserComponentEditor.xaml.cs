/*
 * Edits a user component schema, or a card deck, in a dialog window. When editable, it works on a
 * clone of the schema, so changes reach the caller only through EditedSchema and CloseStatus after
 * a save button sets DialogResult; in read-only mode it shows the original and hides the edit
 * panel. The graph on the canvas comes from Instance: the component itself, the deck's current
 * card, or the card whose name matches the given name. Changing cards resets the canvas and
 * reloads its elements, and card properties raise PropertyChanged so the bindings and the card
 * combo box follow.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Machinations.Annotations;
using Machinations.FromFlash.graph;
using Machinations.FromFlash.machinations.model;
using Machinations.GUI;
using Machinations.UserComponents;
using UserComponent = Machinations.UserComponents.UserComponent;

namespace Machinations.WPF
{
    public partial class UserComponentEditor : INotifyPropertyChanged
    {
        private readonly IUserComponentSchema m_originalSchema;
        /// <summary>
        /// In read-only mode this refers to the same object as m_originalSchema, so nothing is
        /// copied.
        /// </summary>
        private readonly IUserComponentSchema m_editedSchema;
        private UcEditorClosedState m_closeStatus;
        private readonly bool m_editable;
        private readonly String m_name;

        /// <summary>
        /// Deck card graphs that have already been loaded once in this window, so switching back to
        /// a card does not add connection points a second time.
        /// </summary>
        private readonly HashSet<UserComponentGraph> m_alreadyOpened;
        public UserComponentEditor(IUserComponentSchema schema, bool editable, string name, IEnumerable<IUserComponentSchema> otherSchemas, MachinationsGraph machinationsGraph)
        {
            m_editable = editable;
            m_name = name;
            m_originalSchema = schema;
            m_editedSchema =  m_editable
                ? schema.Clone()
                : m_originalSchema;
            m_alreadyOpened = new HashSet<UserComponentGraph>();

            // Must run before the named controls such as PaintingCanvas and GraphControl are used
            // below.
            InitializeComponent();
            PaintingCanvas.BaseGraph = machinationsGraph;
            PaintingCanvas.Initialize(Graph, GraphControl, ComponentsSettings);
            if (m_editable)
            {
                ComponentsSettings.Initialize(Graph, PaintingCanvas);
                GraphControl.ButtonPressed += GraphControlButtonPressed;
                GraphControl.SelectAllPressed += PaintingCanvas.SelectAll;
            }
            else
            {
                EditPanel.Visibility = Visibility.Collapsed;
            }
            LoadElementsToCanvas();
            // Assigned after loading, so the canvas receives the other schemas only once the
            // elements are on it.
            PaintingCanvas.Schemas = otherSchemas.ToList();
            
            UserComponents.AcceptComponents(PaintingCanvas.Schemas, false);
            UserComponents.ButtonChecked += () =>
            {
                GraphControl.GraphButtonUncheck();
                PaintingCanvas.InsertedObject = UserComponents.SelectedComponent;
            };
            PaintingCanvas.EditDisabled = !m_editable;

            if (IsDeck)
            {
                // Any change to the deck's cards closes the window; CloseAfterChanged unsubscribes
                // first so the handler is not left attached to the deck.
                Cards.OnCardsChanged += CloseAfterChanged;
            }
        }

        private void CloseAfterChanged()
        {
            Cards.OnCardsChanged -= CloseAfterChanged;
            Close();
        }

       

        public string ComponentName
        {
            get { return m_editedSchema.Name; }
            set
            {
                m_editedSchema.Name = value;
                OnPropertyChanged("HasName");
            }
        }

        public bool NotFromInitComponent
        {
            // Tested on the original schema's name, so renaming the edited copy does not change
            // it.
            get { return !m_originalSchema.Name.Equals("InitComponent"); }
        }

        public bool HasName
        {
            // False for an empty name and for the reserved name "InitComponent".
            get { return m_editedSchema.Name.Length > 0 && !m_editedSchema.Name.Equals("InitComponent"); }
        }

        /// <summary>
        /// When Instance is null, for example a deck with no current card, an empty graph is
        /// returned instead of throwing.
        /// </summary>
        public UserComponentGraph Graph => Instance?.InternalGraph ?? new UserComponentGraph(null);
        private IUserComponentInstance Instance
        {
            get
            {
                // A non-card schema is used directly as the instance; the cast requires it to be a
                // UserComponent.
                if (!IsDeck) return (UserComponent) m_editedSchema;
                if (m_editable) return Cards.CurrentCard;
                // Read-only decks find their card by the window's name; Single throws if no card
                // or more than one card has that name.
                return Cards.Instances.Single(i => i.Name == m_name);
            }
        }

        public UcEditorClosedState CloseStatus
        {
            get { return m_closeStatus; }
        }

        public IUserComponentSchema EditedSchema
        {
            get { return m_editedSchema; }
        }

        public bool IsDeck
        {
            get { return EditedSchema.Type == UserComponentType.Card; }
        }

        public Cards Cards
        {
            get { return (Cards) m_editedSchema; }
        }

        public ObservableCollection<String> Cards2
        {
            get
            {
                // A new collection is built on every read, and it is null for non-deck schemas.
                if (IsDeck) return new ObservableCollection<string>(Cards.ActualTemplateNames);
                return null;
            }
        }

        public string CardName
        {
            get { return IsDeck ? Cards.CurrentCard.Name : ""; }
            set
            {
                // When the deck rejects the name, nothing is notified and the combo box keeps its
                // items.
                if (!Cards.TrySetCurrentCardName(value)) return;
                OnPropertyChanged("Cards2");
                CardComboBoxRefresh();
            }
        }

        public int CardDensity
        {
            get { return IsDeck ? Cards.CurrentCard.Density : 0; }
            set
            {
                Cards.CurrentCard.Density = value;
                CardComboBoxRefresh();
            }
        }

        public bool Shuffle
        {
            get { return IsDeck && Cards.Shuffle; }
            set { Cards.Shuffle = value; }
        }

        public string SelectedCard
        {
            get { return IsDeck ? Cards.CurrentCard.Name : ""; }
            set
            {
                // Ignores null and the card that is already current, for example when the combo
                // box is rebinding its items.
                if (Cards.CurrentCard.Name.Equals(value) || value == null) return;
                Cards.ChooseActiveTemplate(value);
                ChangeCard();
            }
        }

        public bool IsEditable => m_editable;

        private void ChangeCard()
        {
            // The canvas is cleared and pointed at the new current card's graph before its
            // elements are loaded.
            PaintingCanvas.Reset(Graph);
            LoadElementsToCanvas();
            OnPropertyChanged("CardDensity");
            OnPropertyChanged("CardName");
        }


        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (m_editable) KeyDownEdit(e);
        }
         private void KeyDownEdit(KeyEventArgs e)
        {
            // Both Delete and Escape remove the current selection from the canvas.
            if (e.Key == Key.Delete || e.Key == Key.Escape)
            {
                PaintingCanvas.Delete();
            }
            else if (ProgramControlUtils.IsFunctionKey(e.Key)) GraphControl.SetButton(e.Key);
        }

        private void LoadElementsToCanvas()
        {
            // A graph with no elements leaves the canvas empty.
            if (Graph.Elements.Count > 0)
            {
                var elements = Instance.UnzippedElements;

                Dictionary<GraphElement, IObjectView> createdViews = new Dictionary<GraphElement, IObjectView>();

                // Views for every element are created first, so that when connections are joined
                // in the second pass both endpoints can be found in createdViews.
                elements.ForEach(e => ProgramControlUtils.CreateViews(e, PaintingCanvas, createdViews, elements, true));

                // Points are added only when editing, and for decks only on a card's first load:
                // open card A, switch to B, then return to A, and this is false for A.
                bool addPointsToConnections = m_editable && (!IsDeck || !m_alreadyOpened.Contains(Graph));
                elements.ForEach(e =>
                {
                    MachinationsConnection c = e as MachinationsConnection;
                    if (c != null)
                    {
                        ProgramControlUtils.ConnectConnections(c, Graph.Elements, createdViews, false, addPointsToConnections);
                    }
                });
                if (IsDeck) m_alreadyOpened.Add(Graph);
            }
        }

        #region Buttons
        private void GraphControlButtonPressed()
        {
            PaintingCanvas.InsertedObject = GraphControl.CreateElement();
        }

        private void SaveClick(object sender, RoutedEventArgs e)
        {
            // The button's Tag picks the outcome: "ChangeAll", "ChangeOne" or "Delete".
            string tag = (string)((FrameworkElement)sender).Tag;
            if (tag == "ChangeAll")
            {
                m_closeStatus = UcEditorClosedState.OverwriteAll;
                // Overwriting every use keeps the original name, so a rename made in this editor
                // is dropped.
                m_editedSchema.Name = m_originalSchema.Name;
            }
            else if (tag == "ChangeOne") m_closeStatus = UcEditorClosedState.SaveAsNew;
            else if (tag == "Delete") m_closeStatus = UcEditorClosedState.Delete;
            // Setting DialogResult closes the dialog with a true result for ShowDialog.
            DialogResult = true;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            // Closing without a save leaves m_closeStatus at its default value.
            Close();
        }
        #endregion

        private void AddCardClick(object sender, RoutedEventArgs e)
        {
            // The newly created template's name is returned and made the active card.
            string name = Cards.CreateCardTemplate(true);
            Cards.ChooseActiveTemplate(name);
            CardComboBoxRefresh();
            ChangeCard();
        }

        private void RemoveCardClick(object sender, RoutedEventArgs e)
        {
            Cards cards = (Cards) m_editedSchema;
            // Removing the only card instead closes the dialog with a Delete status for the
            // caller.
            if (cards.TemplateNames.Count > 1)
            {
                cards.RemoveCardTemplate(CardName);
                ChangeCard();
                CardComboBoxRefresh();
            }
            else
            {
                m_closeStatus = UcEditorClosedState.Delete;
                DialogResult = true;
            }
        }

        private void CardComboBoxRefresh()
        {
            OnPropertyChanged("Cards2");
            // Cards2 is rebuilt on every read, so the selected item is taken from a fresh list by
            // the current card's name.
            CardComboBox.SelectedItem = Cards2[Cards2.IndexOf(Cards.CurrentCard.Name)];
        }

        private void ChangeOrder(object sender, RoutedEventArgs e)
        {
            CardsOrderEditor editor = new CardsOrderEditor(Cards.Order, Cards.TemplateNames);
            editor.Activate();
            // The order is replaced only when the order editor is confirmed.
            if (editor.ShowDialog() == true)
            {
                Cards.Order = editor.Cards.ToList();
            }
        }

    }
}
