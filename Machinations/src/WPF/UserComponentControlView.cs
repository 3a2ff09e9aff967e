/*
 * Backs a WPF palette of user components and card sets, held in two observable lists that bindings
 * watch, plus a third list of cards created elsewhere. The lists are filled by scanning the
 * components directory (ReloadComponents), by taking a supplied sequence (AcceptComponents), or by
 * merging schemas from a diagram (TryAddComponents). Clicking a toggle button stores the chosen
 * schema in SelectedComponent and raises ButtonChecked. Checking a button first unchecks the one
 * tracked before it, so at most one stays checked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml;
using Machinations.Annotations;
using Machinations.UserComponents;

namespace Machinations.WPF
{
    /// <summary>
    /// Interaction logic for UserComponentControlView.xaml
    /// </summary>
    public partial class UserComponentControlView : INotifyPropertyChanged
    {
        readonly ObservableCollection<UserComponent> m_userComponents = new ObservableCollection<UserComponent>();
        readonly ObservableCollection<Cards> m_cards = new ObservableCollection<Cards>();
        /// <summary>
        /// Holds the cards from the last CreatedCardsChanged call that differed from the current
        /// contents.
        /// </summary>
        ObservableCollection<Cards> m_createdCards = new ObservableCollection<Cards>();
        
        /// <summary>
        /// The palette button checked most recently, or null; UncheckButton uses it to clear the
        /// old check.
        /// </summary>
        ToggleButton m_checkedButton;

        private bool m_cardsAllowed = true;
        private IUserComponentSchema m_selectedComponent;

        /// <summary>
        /// Invoked only after a button is checked and SelectedComponent is set, so handlers can
        /// read the new selection.
        /// </summary>
        public Action ButtonChecked;

        public UserComponentControlView()
        {
            InitializeComponent();
        }

        public ObservableCollection<UserComponent> UserComponents => m_userComponents;

        public ObservableCollection<Cards> Cards => m_cards;

        public bool HasCreatedCards => CreatedCards.Count > 0;

        public ObservableCollection<Cards> CreatedCards => m_createdCards;

        public IUserComponentSchema SelectedComponent => m_selectedComponent;

        public bool CardsAllowed
        {
            get { return m_cardsAllowed; }
            // PropertyChanged is raised only on a real change, and CallerMemberName fills in the
            // name CardsAllowed.
            internal set
            {
                if (m_cardsAllowed == value) return;
                m_cardsAllowed = value;
                OnPropertyChanged();
            }
        }

        public void ReloadComponents()
        {
            m_userComponents.Clear();
            m_cards.Clear();

            // Creating the folder first means GetFiles finds an empty folder instead of throwing
            // on a missing one.
            Directory.CreateDirectory(MachinationsVariables.ComponentsDirectory);

            var componentFiles = Directory.GetFiles(MachinationsVariables.ComponentsDirectory);

            var notLoaded = new StringBuilder();

            foreach (var fileName in componentFiles)
            {
                try
                {
                    // Skips a path already used as the Name of a loaded entry.
                    if (m_cards.All(uc => uc.Name != fileName) && m_userComponents.All(uc => uc.Name != fileName))
                    {
                        var doc = new XmlDocument();
                        // With no resolver, Load does not fetch external resources, such as DTDs,
                        // that a file refers to.
                        doc.XmlResolver = null;
                        doc.Load(fileName);
                        var rootElement = doc.DocumentElement;
                        // The root element name picks the kind. Any other root throws, and the
                        // catch below records the file as not loaded.
                        if (rootElement.Name.Equals("ComponentTemplate"))
                            m_userComponents.Add(new UserComponent(fileName));
                        else if (rootElement.Name.Equals("CardsTemplate"))
                            m_cards.Add(new Cards(fileName));
                        else
                            throw new ArgumentException();
                    }
                }
                catch (Exception)
                {
                    // A bad file does not stop the loop. All failures are shown together in one
                    // message box afterwards.
                    notLoaded.AppendLine(fileName);
                }
            }

            if (notLoaded.Length > 0)
                MessageBox.Show("Unable to load components: " + Environment.NewLine + notLoaded);
        }

        /// <summary>
        /// Appends without clearing or deduplicating. An item of neither type throws partway, which
        /// leaves the earlier items added and CardsAllowed unchanged.
        /// </summary>
        public void AcceptComponents(IEnumerable<IUserComponentSchema> existingComponents, bool cardsAllowed = false)
        {
            foreach (var uc in existingComponents)
            {
                if (uc is UserComponent)
                {
                    m_userComponents.Add((UserComponent)uc);
                }
                else if (uc is Cards)
                {
                    m_cards.Add((Cards)uc);
                }
                else
                {
                    throw new ArgumentException();
                }
            }

            CardsAllowed = cardsAllowed;
        }

        public void CreatedCardsChanged(List<IUserComponentSchema> createdComponents)
        {
            // Compares in order using the elements' equality. If the list holds [A, B] and the
            // cards passed in are [A, B], nothing changes. If they are [B, A], the list is
            // rebuilt.
            if (CreatedCards.SequenceEqual(createdComponents.Where(cc =>
                cc.Type == UserComponentType.Card))) return;
            CreatedCards.Clear();

            foreach (var newCard in createdComponents.Where(uc => uc.Type == UserComponentType.Card))
            {
                // The cast assumes every schema whose Type is Card is a Cards instance.
                CreatedCards.Add((Cards)newCard);
            }

            // The collection raises its own change events. These calls update bindings on the
            // properties, including HasCreatedCards, which is derived from the count.
            OnPropertyChanged(nameof(CreatedCards));
            OnPropertyChanged(nameof(HasCreatedCards));
        }

        #region ButtonsActions

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // toggle button check
            var toggleButton = sender as ToggleButton;
            // IsChecked is nullable, so only true counts. Clicking a checked button unchecks it,
            // and the else branch then clears the selection.
            if (toggleButton?.IsChecked == true)
            {
                // Clears the previously checked button before this one is tracked in its place.
                UncheckButton();

                m_checkedButton = toggleButton;
                // impl interface items, eg UserComponent
                if (toggleButton.DataContext is IUserComponentSchema)
                    m_selectedComponent = (IUserComponentSchema)toggleButton.DataContext;
                else
                {
                    // dummy items, identified by their Tag
                    switch ((string)toggleButton.Tag)
                    {
                        // Placeholder buttons create a new empty schema with a fixed name. An
                        // unknown Tag throws.
                        case "UserComponent":
                            m_selectedComponent = new UserComponent { Name = "InitComponent" };
                            break;
                        case "Card":
                            m_selectedComponent = new Cards { Name = "InitCards" };
                            break;
                        default:
                            throw new ArgumentException();
                    }
                }

                ButtonChecked?.Invoke();
            }
            else
                UncheckButton();
        }

        //not thread safe
        public void UncheckButton()
        {
            // Does nothing when no button is tracked. Otherwise it raises PropertyChanged with the
            // button's Name, then drops both the button and the selection.
            if (m_checkedButton == null) return;
            m_checkedButton.IsChecked = false;
            OnPropertyChanged(m_checkedButton.Name);
            m_checkedButton = null;
            m_selectedComponent = null;
        }
        #endregion

        #region INotifyPropertyChanged Implementatio
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        public void TryAddComponents(IEnumerable<IUserComponentSchema> ucs)
        {
            foreach (var uc in ucs)
            {
                // add only if schema doesn't exist
                var innerUcs = uc.GetInnerComponents();
                // Recursing first means nested schemas reach the palette before the component that
                // contains them.
                TryAddComponents(innerUcs);

                if (uc.Type == UserComponentType.UserComponent)
                {
                    // Duplicates are found by SameSchema, not by reference. Only newly added
                    // schemas are written to the folder. The palette keeps a clone read back from
                    // that file, so placing it never puts the diagram's own component in again.
                    if (!m_userComponents.Any(c => c.SameSchema(uc)))
                    {
                        uc.SaveToComponentsFolder();
                        m_userComponents.Add((UserComponent)uc.Clone());
                    }
                }
                else if(uc.Type == UserComponentType.Card)
                {
                    if (!m_cards.Any(c=>c.SameSchema(uc)))
                    {
                        // Unlike components, the card instance itself is stored, not a clone, and
                        // it is saved after being added.
                        m_cards.Add((Cards)uc);
                        uc.SaveToComponentsFolder();
                    }
                }
            }
        }
    }
}
