/*
 * Backs a WPF settings panel with the properties its XAML binds to, which read and write either
 * the settings of a MachinationsGraph or the models behind the objects selected on a
 * PaintingCanvas. Initialize must run first: it stores the graph and canvas, hooks the graph's
 * size and load events when the graph is a MachinationsGraph, and only then builds the XAML
 * components. Graph getters fall back to empty, zero or false for other graph types, while
 * selection getters read the first selected object and setters write to every selected one.
 * HideSettings picks which panels to show from the kinds of objects in the selection, then forces
 * their bindings to re-read, because most of these properties raise no change notice of their own.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Machinations.Annotations;
using Machinations.FromFlash.machinations.model;
using Machinations.GUI;
using Machinations.UserComponents;
using GraphElement = Machinations.FromFlash.graph.GraphElement;

namespace Machinations.WPF
{
    public partial class ComponentsSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Label values offered as quick choices; picking one goes through SelectedCommonValue,
        /// which writes it as the label of every selected object.
        /// </summary>
        private readonly List<string> m_commonStateCValues = new List<string> { "D6", "R6", "*", "+1" };

        /// <summary>
        /// Set by Initialize; most graph properties cast it to MachinationsGraph, so their getters
        /// test IsMachinationsGraph first and their setters expect that type.
        /// </summary>
        private FromFlash.graph.Graph m_graph;
        /// <summary>
        /// Source of both the current selection and the canvas size; also set by Initialize.
        /// </summary>
        private PaintingCanvas m_paintingCanvas;
        /// <summary>
        /// Last value chosen through SelectedCommonValue; no other member touches it.
        /// </summary>
        private string m_selectedCommonLabel;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fields are assigned before InitializeComponent, so any binding read while the XAML loads
        /// already finds the graph and the canvas in place.
        /// </summary>
        public void Initialize(FromFlash.graph.Graph graph, PaintingCanvas canvas)
        {
			m_graph = graph;
            // IsMachinationsGraph reads m_graph, so the graph must be stored before this test.
            if (IsMachinationsGraph)
            {
                ((MachinationsGraph) graph).SizeChanged += OnSizeChanged;
                ((MachinationsGraph)graph).GraphLoaded += () => HideSettings();
            }
			m_paintingCanvas = canvas;
            OnPropertyChanged(nameof(HasTurnPools));
            InitializeComponent();
        }

        /// <summary>
        /// Read from the canvas on each access rather than cached, so every getter sees the current
        /// selection.
        /// </summary>
        private List<IObjectView> SelectedObjects
        {
            get
            {
                return m_paintingCanvas.SelectedObjects;
            }
        }

        /// <summary>
        /// The getter returns an empty string for other graph types, but the setter casts without a
        /// check and so expects a MachinationsGraph; the string and bool graph properties below
        /// follow the same pattern.
        /// </summary>
        public string GraphName
        {
            get
            {
                return IsMachinationsGraph ? ((MachinationsGraph) m_graph).Name : "";
            }
            set
            {
                ((MachinationsGraph) m_graph).Name = value;
            }
        }

        public string GraphAuthor
        {
            get
            {
                return IsMachinationsGraph ? ((MachinationsGraph) m_graph).Author : "";
            }
            set
            {
                ((MachinationsGraph) m_graph).Author = value;
            }
        }

        public int GraphSelectedTimeMode
        {
            get
            {
                // The ComboBox index is one less than the enum value. For example, index 0
                // (Turn-based) stands for TimeMode 1, and the setter adds the 1 back.
                return IsMachinationsGraph ? (int) ((MachinationsGraph) m_graph).TimeMode - 1 : 0;
            }
            set
            {
                ((MachinationsGraph) m_graph).TimeMode = (TimeMode) (value + 1);
                // GraphActionIsVisible depends on TimeMode, so raising it here shows or hides the
                // actions row as soon as the mode changes.
                OnPropertyChanged(nameof(GraphActionIsVisible));
            }
        }

        /// <summary>
        /// True only for a MachinationsGraph whose time mode is TurnBased.
        /// </summary>
        public bool GraphActionIsVisible
        {
            get
            {
                return IsMachinationsGraph && ((MachinationsGraph) m_graph).TimeMode == TimeMode.TurnBased;
            }
        }

        /// <summary>
        /// Uses an as-cast and returns 0 for other graph types; the setter still requires a
        /// MachinationsGraph.
        /// </summary>
        public double GraphFireInterval
        {
            get
            {
                var machinationsGraph = m_graph as MachinationsGraph;
                return machinationsGraph != null ? machinationsGraph.FireInterval : 0;
            }
            set
            {
                ((MachinationsGraph) m_graph).FireInterval = value;
            }
        }

        public int GraphActionsPerTurn
        {
			get
			{
				var machinationsGraph = m_graph as MachinationsGraph;
				if (machinationsGraph != null) return machinationsGraph.ActionsPerTurn;
				return 0;
			}
			set
			{
				((MachinationsGraph)m_graph).ActionsPerTurn = value;
			}
        }

        public int GraphDistributionIndex
        {
            get
            {
                // Same offset as the time mode: index 1 (Fixed speed) is DistributionMode 2.
                return IsMachinationsGraph ? (int) ((MachinationsGraph) m_graph).DistributionMode - 1 : 0;
            }
            set
            {
                ((MachinationsGraph) m_graph).DistributionMode = (DistributionMode) (value + 1);
            }
        }

        public bool GraphColorCoding
        {
            get
            {
                return IsMachinationsGraph && ((MachinationsGraph) m_graph).ColorCoding;
            }
            set
            {
                ((MachinationsGraph) m_graph).ColorCoding = value;
            }
        }

        public bool CanSkipTurn
        {
            get
            {
                return IsMachinationsGraph && ((MachinationsGraph) m_graph).CanSkipTurn;
            }
            set
            {
                ((MachinationsGraph) m_graph).CanSkipTurn = value;
            }
        }

        public string GraphDice
        {
            get
            {
                return IsMachinationsGraph ? ((MachinationsGraph) m_graph).Dice : "";
            }
            set
            {
                ((MachinationsGraph) m_graph).Dice = value;
            }
        }

        public string GraphSkill
        {
            get
            {
                return IsMachinationsGraph ? ((MachinationsGraph) m_graph).Skill : "";
            }
            set
            {
                ((MachinationsGraph) m_graph).Skill = value;
            }
        }

        public string GraphMultiplayer
        {
            get
            {
                return IsMachinationsGraph ? ((MachinationsGraph) m_graph).Multiplayer : "";
            }
            set
            {
                ((MachinationsGraph) m_graph).Multiplayer = value;
            }
        }

        public string GraphStrategy
        {
            get
            {
                return IsMachinationsGraph ? ((MachinationsGraph) m_graph).Strategy : "";
            }
            set
            {
                ((MachinationsGraph) m_graph).Strategy = value;
            }
        }

        /// <summary>
        /// Convert.ToInt32 rounds the canvas width to the nearest whole number, with ties going to
        /// the even value, so 800.5 shows as 800 and 801.5 as 802.
        /// </summary>
        public int GraphWidth
        {
			get
			{
				return Convert.ToInt32(m_paintingCanvas.CanvasWidth);
			}
			set
			{
				m_paintingCanvas.CanvasWidth = Convert.ToDouble(value);
			}
        }

        public int GraphHeight
        {
			get
			{
				return Convert.ToInt32(m_paintingCanvas.CanvasHeight);
			}
			set
			{
				m_paintingCanvas.CanvasHeight = Convert.ToDouble(value);
			}
        }

        /// <summary>
        /// With several objects selected, the first object's color is shown, and a new color is
        /// applied to all of them; Black is shown when nothing is selected.
        /// </summary>
        public Color SelectedColor
        {
            get
            {
				if (SelectedObjects == null || !SelectedObjects.Any())
				{
					return Colors.Black;
				}
				else return SelectedObjects.First().BaseColor;
            }
            set
            {
				SelectedObjects.ForEach(selected => selected.BaseColor = value);
            }
        }

        /// <summary>
        /// Returns the graph's own TurnPools collection, or a fresh empty collection for other
        /// graph types.
        /// </summary>
        public ObservableCollection<Pool> GraphSpecialPools
        {
            get
            {
                var machinationsGraph = m_graph as MachinationsGraph;
                if (machinationsGraph != null) return machinationsGraph.TurnPools;
                return new ObservableCollection<Pool>();
            }
            set
            {
            }
        }

        /// <summary>
        /// Shows the first selected object's label, or an empty string when the selection is empty;
        /// the setter gives every selected object the same label.
        /// </summary>
        public string SelectedLabel
        {
            get
            {
				if (SelectedObjects == null || !SelectedObjects.Any())
				{
					return "";
				}
				else return SelectedObjects.First().Label;
            }
            set
            {
                SelectedObjects.ForEach((selected) => selected.Label = value);
            }
        }

        /// <summary>
        /// The getter casts the first selected object to a node view and so expects a node at the
        /// head of the list, while the setter filters with Where and skips any selected object that
        /// is not a node.
        /// </summary>
        public int SelectedNodeActivationIndex
        {
            get
            {
				if (SelectedObjects == null || !SelectedObjects.Any())
				{
					return 0;
				}
				else
				{
					var firstSelected = (INodeView<MachinationsNode>)SelectedObjects.First();
					return firstSelected.ActivationMode;
				}
            }
            set
            {
				foreach (var node in SelectedObjects.Where(so => so is INodeView<MachinationsNode>))
				{
					((INodeView<MachinationsNode>)node).ActivationMode = value;
				}
            }
        }

		/// <summary>
		/// Same shape as the activation index, but it reads and writes Actions on each node's model
		/// rather than on the view.
		/// </summary>
		public int SelectedNodeActions
		{
			get
			{
				if (SelectedObjects == null || !SelectedObjects.Any()) return 0;
				else return ((INodeView<MachinationsNode>)SelectedObjects.First()).Model.Actions;
			}
			set
			{
				foreach (var node in SelectedObjects.Where(so => so is INodeView<MachinationsNode>))
				{
					((INodeView<MachinationsNode>)node).Model.Actions = value;
				}
			}
		}

		public int SelectedNodePullIndex
        {
            get
            {
				if (SelectedObjects == null || !SelectedObjects.Any())
				{
					return 0;
				}
				else
				{
					var firstSelected = (INodeView<MachinationsNode>)SelectedObjects.First();
					return firstSelected.PullMode;
				}
            }
            set
            {
				foreach (var node in SelectedObjects.Where(so => so is INodeView<MachinationsNode>))
				{
					((INodeView<MachinationsNode>)node).PullMode = value;
				}
            }
        }

        /// <summary>
        /// The getter treats the first node's model as a Source, and the setter casts every
        /// selected object to IObjectView&lt;Source&gt;.
        /// </summary>
        public Color SelectedNodeResourcesColor
        {
            get
            {
				if (SelectedObjects == null || !SelectedObjects.Any())
				{
					return Colors.Black;
				}
				else return ((Source)SelectedObjects.Cast<INodeView<MachinationsNode>>().First().Model).ResourceColor;
            }
            set
            {
                // Select is lazy, so each cast runs only when the foreach reaches that item.
                var nodes = SelectedObjects.Select(so => ((IObjectView<Source>)so).Model);
                
                    foreach (Source node in nodes)
                    {
                        node.ResourceColor = value;
                    }
            }
        }

		/// <summary>
		/// The getter reads the model's StartingResources, while the setter goes through the view's
		/// ResourcesCount instead of the model field.
		/// </summary>
		public int SelectedPoolResources
		{
			get
			{
				if (SelectedObjects == null || !SelectedObjects.Any()) return 0;
				else
				{
					var firstSelected = (PoolView)SelectedObjects.First();
					return firstSelected.Model.StartingResources;
				}
			}
			set
			{
                 SelectedObjects.ForEach(so =>
                    {
                        ((PoolView)so).ResourcesCount = value;
                    });
			}
		}

		public int SelectedPoolCapacity
		{
			get
			{
				// Returns -1 rather than 0 when nothing is selected.
				if (SelectedObjects == null || !SelectedObjects.Any()) return -1;
				else
				{
					var firstSelected = (PoolView)SelectedObjects.First();
					return firstSelected.Model.Capacity;
				}
			}
			set
			{
                SelectedObjects.ForEach(so => ((PoolView)so).Model.Capacity = value);
			}
		}

		public bool SelectedTurnPool
		{
			get
			{
				if (SelectedObjects == null || !SelectedObjects.Any()) return false;
				else
				{
					var firstSelected = (PoolView)SelectedObjects.First();
					return firstSelected.Model.IsTurnPool;
				}
			}
			set
			{
                SelectedObjects.ForEach(so => ((PoolView)so).Model.IsTurnPool = value);
                // The turn pool mode row binds its visibility to SelectedTurnPool, and
                // HasTurnPools is raised as well so the graph-level turn pools row re-checks the
                // graph's list after the flag changes.
                OnPropertyChanged(nameof(SelectedTurnPool));
				OnPropertyChanged(nameof(HasTurnPools));
			}
		}

		public int SelectedTurnPoolMode
		{
			get
			{
				if (SelectedObjects == null || !SelectedObjects.Any()) return 0;
				else
				{
					var firstSelected = (PoolView)SelectedObjects.First();
					return firstSelected.Model.TurnPoolMode;
				}
			}
			set
			{
                SelectedObjects.ForEach(so => ((PoolView)so).Model.TurnPoolMode = value);
			}
		}

		public bool FireTwice
		{
			get
			{
				if (SelectedObjects == null || !SelectedObjects.Any()) return false;
				else
				{
					var firstSelected = (PoolView)SelectedObjects.First();
					return firstSelected.Model.FireTwice;
				}
			}
			set
			{
                SelectedObjects.ForEach(so => ((PoolView)so).Model.FireTwice = value);
			}
		}

		public int SelectedGateModeIndex
		{
			get
			{
				// Uses the same offset as the time mode: GateMode value n appears at ComboBox
				// index n - 1, and the setter adds the 1 back.
				if (SelectedObjects == null || !SelectedObjects.Any()) return 0;
				else return (int)((GateView)SelectedObjects.First()).Model.GateType - 1;
			}
			set
			{
				SelectedObjects.ForEach(o => ((GateView)o).Model.GateType = (GateMode)(value + 1));
			}
		}

		public int SelectedLineOrRegisterMinValue
		{
			get
			{
				if (SelectedObjects == null || !SelectedObjects.Any()) return 0;
				else
				{
					// Looks for the first connection anywhere in the selection, not only at its
					// head; the register's value is read only when no connection is selected.
					var connectionView = SelectedObjects.OfType<IConnectionView>().FirstOrDefault();
					if (connectionView != null) return Convert.ToInt32(connectionView.Model.Label.Min);
					else return ((RegisterView)SelectedObjects.First()).Model.MinValue;
				}
			}
			set
			{
				// Connection labels are written only when every selected object is a connection;
				// any other mix takes the register branch, which casts each object to
				// RegisterView.
				if (SelectedObjects.All(o => o is IConnectionView))
				{
					SelectedObjects.ForEach(o => ((IConnectionView) o).Model.Label.Min = value);
				}
				else
					SelectedObjects.ForEach(o => ((RegisterView) o).Model.MinValue = value);
			}
		}

		public int SelectedLineOrRegisterMaxValue
		{
			get
			{
				if (SelectedObjects == null || !SelectedObjects.Any()) return 0;
				else
				{
					var connectionView = SelectedObjects.OfType<IConnectionView>().FirstOrDefault();
					if (connectionView != null) return Convert.ToInt32(connectionView.Model.Label.Max);
					else return ((RegisterView)SelectedObjects.First()).Model.MaxValue;
				}
			}
			set
			{
				if (SelectedObjects.All(o => o is IConnectionView))
				{
					SelectedObjects.ForEach(o => ((IConnectionView) o).Model.Label.Max = value);
				}
				else
					SelectedObjects.ForEach(o => ((RegisterView) o).Model.MaxValue = value);
			}
		}

        /// <summary>
        /// The fixed list behind the common label choices.
        /// </summary>
        public List<string> CommonStateCValues
        {
            get { return m_commonStateCValues; }
        }

        public string SelectedCommonValue
        {
            get { return m_selectedCommonLabel; }
            // The label is written first, then SelectedLabel is raised so the label box shows the
            // new text, and only after that is the choice remembered.
            set
            {
                SelectedLabel = value;
                OnPropertyChanged(nameof(SelectedLabel));
                m_selectedCommonLabel = value;
            }
        }

        public bool ForwardOnly
        {
            get
            {
                if (SelectedObjects == null || !SelectedObjects.Any()) return false;
                else
                {
                    // Reads the first state connection in the selection; the result is false when
                    // the selection holds none.
                    var selected = SelectedObjects.OfType<StateConnectionView>().FirstOrDefault();
                    if (selected != null) return ((StateConnection)selected.Model).ForwardOnly;
                    else return false;
                }
            }
            set
            {
                SelectedObjects.ForEach(o => ((StateConnection)((IConnectionView) o).Model).ForwardOnly = value);
            }
        }

        public bool SelectedDelayIsQueue
        {
			get
			{
				// Only the exact string "queue" reads as true, so any other DelayType shows as
				// false; the setter writes "queue" for true and "normal" for false.
				if (SelectedObjects == null || !SelectedObjects.Any()) return false;
				else return ((DelayView) SelectedObjects.First()).Model.DelayType == "queue";
			}
			set
			{
                SelectedObjects.ForEach(o => ((DelayView)o).Model.DelayType = value ? "queue" : "normal");
			}
        }

        /// <summary>
        /// Reads the script from the first selected object as an ArtifitialPlayerView; the setter
        /// gives every selected one the same script.
        /// </summary>
        public string SelectedAIScript
        {
            get
            {
                if (SelectedObjects == null || !SelectedObjects.Any()) return "";
                else return ((ArtifitialPlayerView) SelectedObjects.First()).Model.Script;
            }
            set
            {
                SelectedObjects.ForEach(o => ((ArtifitialPlayerView) o).Model.Script = value);
            }
        }

		public bool SelectedRegisterIsInteractive
        {
            get
            {
				if (SelectedObjects == null || !SelectedObjects.Any()) return false;
				else return ((RegisterView) SelectedObjects.First()).Interactive;
            }
            set
            {
                SelectedObjects.ForEach(o => ((RegisterView) o).Interactive = value);
                // Raised after writing so that controls bound to this flag re-read it straight
                // away.
                OnPropertyChanged(nameof(SelectedRegisterIsInteractive));
            }
        }

		public int SelectedRegisterStartingValue
		{
			get
			{
				if (SelectedObjects == null || !SelectedObjects.Any()) return 0;
				else return ((RegisterView)SelectedObjects.First()).Model.StartValue;
			}
			set
			{
                // Each register view gets RefreshText right after its model's StartValue changes.
                SelectedObjects.ForEach(o =>
                    {
                        ((RegisterView)o).Model.StartValue = value;
                        ((RegisterView)o).RefreshText();
                    });
			}
		}

        public int SelectedRegisterStep
        {
			get
			{
				if (SelectedObjects == null || !SelectedObjects.Any()) return 0;
				else return ((RegisterView)SelectedObjects.First()).Model.ValueStep;
			}
			set
			{
				SelectedObjects.ForEach(o => ((RegisterView)o).Model.ValueStep = value);
			}
        }

        /// <summary>
        /// The test that guards every graph-level getter.
        /// </summary>
        public bool IsMachinationsGraph
        {
            get
            {
                return m_graph is MachinationsGraph;
            }
        }

        public int UserComponentRadius
        {
            get
            {
				if (SelectedObjects == null || !SelectedObjects.Any()) return 0;
				else return ((UserComponentView)SelectedObjects.First()).Model.Radius;
            }
            set
            {
                SelectedObjects.ForEach(o => ((UserComponentView)o).Model.Radius = value);
            }
        }

        public Color UserComponentColor
        {
            get
            {
				// Returns ColorsUtils.InitColor instead of Black when nothing is selected.
				if (SelectedObjects == null || !SelectedObjects.Any()) return ColorsUtils.InitColor;
				else return ((UserComponentView)SelectedObjects.First()).Model.Color;
            }
            set
            {
                SelectedObjects.ForEach(o => ((UserComponentView)o).Model.Color = value);
            }
        }

        /// <summary>
        /// Casts to the concrete ConnectionView type, not to IConnectionView as the label
        /// properties do.
        /// </summary>
        public int Thickness
        {
            get
            {
				if (SelectedObjects == null || !SelectedObjects.Any()) return 0;
				else return ((ConnectionView)SelectedObjects.First()).Model.Thickness;
            }
            set
            {
                SelectedObjects.ForEach(o => ((ConnectionView)o).Model.Thickness = value);
            }
        }

        public int ShowedCard
        {
            get
            {
              if (SelectedObjects == null || !SelectedObjects.Any()) return 0;
              else return ((UserComponentView)SelectedObjects.First()).Model.CurrentCard;
            }
            set
            {
                SelectedObjects.ForEach(o => ((UserComponentView)o).Model.CurrentCard = value);
            }
        }

        /// <summary>
        /// Read-only; it casts the first user component's scheme from GetUcScheme to Cards.
        /// </summary>
        public int CardsCount {
            get
            {
                if (SelectedObjects == null || !SelectedObjects.Any()) return 0;
                else return ((Cards)((UserComponentView)SelectedObjects.First()).Model.GetUcScheme()).CardsCount;
            }
        }

        /// <summary>
        /// True only when the graph is a MachinationsGraph with at least one turn pool.
        /// </summary>
        public bool HasTurnPools
        {
            get
            {
				return IsMachinationsGraph && ((MachinationsGraph) m_graph).TurnPools.Any();
            }
        }

		/// <summary>
		/// Handler for the graph's SizeChanged event; width and height are read from the canvas, so
		/// raising both makes their boxes re-read.
		/// </summary>
		private void OnSizeChanged()
		{
			OnPropertyChanged(nameof(GraphWidth));
			OnPropertyChanged(nameof(GraphHeight));
		}

        /// <summary>
        /// Makes only the panels in except visible and collapses the rest, then walks each visible
        /// panel and calls UpdateTarget on the bindings of its direct children and of the children
        /// of Grids nested directly inside it.
        /// </summary>
        private void HideSettings(IEnumerable<StackPanel> except)
        {
            var settingPanels = new List<StackPanel>
            {
                GraphSettings,
                BaseElementSettings,
                NodeSettings,
                SourceSettings,
                PoolSettings,
                GateSettings,
                ConnectionSettings,
                StateConnectionSettings,
                DelaySettings,
                RegisterSettings,
                AiSettings,
                UserComponentSettings,
                CardsSettings,
                NameSettings
            };

            // Panels missing from except become Collapsed, so they take no layout space.
            settingPanels.ForEach(settings =>
                settings.Visibility = !except.Contains(settings)
                    ? Visibility.Collapsed
                    : Visibility.Visible);
            // Most bound properties never raise PropertyChanged, so without this pass a newly
            // shown panel would keep the values of the previous selection.
            foreach (var element in except)
            {
                element.InvalidateVisual();
                foreach (var child in element.Children)
                {
                    if (child is TextBlock)
                    {
                    }
                    else if (child is TextBox)
                    {
                        ((TextBox) child).GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
                    }
                    else if (child is ToggleButton)
                    {
                        ((ToggleButton) child)
                            .GetBindingExpression(ToggleButton.IsCheckedProperty)?.UpdateTarget();
                    }
                    else if (child is Grid)
                    {
                        // Only one level of Grid nesting is walked; controls nested deeper are not
                        // refreshed here.
                        foreach (UIElement uiElement in ((Grid) child).Children)
                        {
                            if (uiElement is TextBlock)
                            {
                            }
                            else if (uiElement is TextBox)
                            {
                                ((TextBox) uiElement).GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
                            }
                            else if (uiElement is ComboBox)
                            {
                                ((ComboBox) uiElement).GetBindingExpression(Selector.SelectedIndexProperty)
                                    ?.UpdateTarget();
                            }
                            else if (uiElement is CheckBox)
                            {
                                ((CheckBox) uiElement)
                                    .GetBindingExpression(ToggleButton.IsCheckedProperty)?.UpdateTarget();
                            }
                            else if (uiElement is Xceed.Wpf.Toolkit.ColorPicker)
                            {
                                ((Xceed.Wpf.Toolkit.ColorPicker) uiElement)
                                    .GetBindingExpression(Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty)
                                    ?.UpdateTarget();
                            }
                            else if (uiElement is Xceed.Wpf.Toolkit.ShortUpDown)
                            {
                                ((Xceed.Wpf.Toolkit.ShortUpDown) uiElement)
                                    .GetBindingExpression(Xceed.Wpf.Toolkit.Primitives.UpDownBase<short?>.ValueProperty)
                                    ?.UpdateTarget();
                                ((Xceed.Wpf.Toolkit.ShortUpDown) uiElement)
                                    .GetBindingExpression(Xceed.Wpf.Toolkit.Primitives.UpDownBase<short?>.MaximumProperty)
                                    ?.UpdateTarget();
                                ((Xceed.Wpf.Toolkit.ShortUpDown) uiElement)
                                    .GetBindingExpression(Xceed.Wpf.Toolkit.Primitives.UpDownBase<short?>.MinimumProperty)
                                    ?.UpdateTarget();
                            }
                            else if (uiElement is ListView)
                            {
                                // The list of turn pools: its items are reloaded, and then the
                                // pools held by the selected objects are highlighted.
                                var listView = (ListView) uiElement;
                                listView.GetBindingExpression(ItemsControl.ItemsSourceProperty)?.UpdateTarget();
                                // A copy is taken because the next line empties SelectedObjects.
                                var selectedObjects = SelectedObjects.ToList();
                                // With the selection emptied, a SelectionChanged handler such as
                                // Selector_OnSelectionChanged, which writes the list's selection
                                // into each selected object's TurnPools, has no object to write
                                // into while the highlights are rebuilt one item at a time.
                                SelectedObjects.Clear();
                                listView.SelectedItems.Clear();
                                for (var i = 0; i < listView.Items.Count; i++)
                                {
                                    // An item is highlighted only if every selected object holds
                                    // that pool: if two objects both hold pool A and only one
                                    // holds pool B, only A is highlighted. When selectedObjects is
                                    // empty, All is true, so every item is highlighted.
                                    if (selectedObjects.All(o => ((IEnumerable<object>) o.GetModelElement().TurnPools).Contains(listView.Items[i])))
                                    {
                                        listView.SelectedItems.Add(listView.Items[i]);
                                    }
                                }
                                
                                // Restores the selection that was saved before the rebuild.
                                SelectedObjects.AddRange(selectedObjects);
                            }
                        }
                    }
                } 
            }
        }

        /// <summary>
        /// Only the argument's emptiness is checked; which panels appear is decided from the canvas
        /// selection.
        /// </summary>
        internal void HideSettings(List<IObjectView> selectedObjects = null)
        {
            // The actions and turn pools rows bind their visibility to these properties, which do
            // not raise a change when the selection changes or a file is opened.
            OnPropertyChanged(nameof(GraphActionIsVisible));
            // HasTurnPools is raised here as well, since the graph's list of turn pools can differ
            // after a load.
            OnPropertyChanged(nameof(HasTurnPools));
            // With no selection and a graph that is not a MachinationsGraph, nothing is shown or
            // hidden, so the panels keep their current visibility.
            if (selectedObjects == null || !selectedObjects.Any())
            {
                if (IsMachinationsGraph)
                {
                    HideSettings(new[] {GraphSettings});
                }
            }
            else if (SelectedObjects.All(sel => sel is IConnectionView))
            {
                // StateConnectionSettings appears only when every selected connection is a state
                // connection; a mixed set of connections gets just the common connection panels.
                HideSettings(SelectedObjects.All(sel => sel is StateConnectionView)
                    ? new[] {BaseElementSettings, ConnectionSettings, StateConnectionSettings}
                    : new[] {BaseElementSettings, ConnectionSettings});
            }
            else if (SelectedObjects.All(sel => sel is INodeView<MachinationsNode>))
            {
                // Order matters here: a selection of pools would also match the source, pool,
                // converter and trader test below and would then lose PoolSettings. Two pools take
                // this branch, while a pool together with a source falls to that later test.
                if (SelectedObjects.All(sel => sel is PoolView))
                {
                    HideSettings(new[] {BaseElementSettings, NodeSettings, SourceSettings, PoolSettings});
                    // The turn pool mode row binds its visibility to this property.
                    OnPropertyChanged(nameof(SelectedTurnPool));
                }
                else if (SelectedObjects.All(sel => sel is GateView))
                {
                    HideSettings(new[] {BaseElementSettings, NodeSettings, GateSettings});
                }
                else if (SelectedObjects.All(sel => sel is SourceView || sel is PoolView || sel is ConverterView || sel is TraderView))
                {
                    HideSettings(new[] {BaseElementSettings, NodeSettings, SourceSettings});
                }
                else if (SelectedObjects.All(sel => sel is DelayView))
                {
                    HideSettings(new[] {BaseElementSettings, NodeSettings, DelaySettings});
                }
                else if (SelectedObjects.All(sel => sel is RegisterView))
                {
                    // Registers get no NodeSettings, although they passed the node view test
                    // above; SelectedRegisterIsInteractive is raised so its controls refresh.
                    HideSettings(new[] {BaseElementSettings, RegisterSettings});
                    OnPropertyChanged(nameof(SelectedRegisterIsInteractive));
                }
                else if (SelectedObjects.All(sel => sel is ArtifitialPlayerView))
                {
                    // Artificial players keep the node panel and add the script panel.
                    HideSettings(new[] { BaseElementSettings, NodeSettings, AiSettings });
                }
                else
                {
                    // A mix of node kinds that fits none of the cases above shows only the panels
                    // they all share.
                    HideSettings(new[] {BaseElementSettings, NodeSettings});
                }
            }
            else if (SelectedObjects.All(sel => sel is InOutInnerView))
            {
                // Inner in/out views show the name panel alone, without BaseElementSettings.
                HideSettings(new[] { NameSettings });
            }
            else if (SelectedObjects.All(sel => sel is UserComponentView))
            {
                // The cards panel is added only when every selected user component is of the Card
                // type.
                if (SelectedObjects.All(sel => ((UserComponentView)sel).Model.Type == UserComponentType.Card))
                    HideSettings(new[] {UserComponentSettings, CardsSettings});
                else HideSettings(new[] {UserComponentSettings});
            }
            else
                HideSettings(new[] {BaseElementSettings});
        }
        
        /// <summary>
        /// CallerMemberName fills in the name when this is called without one; every call in this
        /// class passes nameof explicitly.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // PropertyChanged is null until a binding subscribes, hence the null-conditional call.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The sender must be a StackPanel whose DataContext is a GraphElement, on which Selected
        /// is called when the pointer enters.
        /// </summary>
        private void UIElement_OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            GraphElement graphElement = (GraphElement) ((StackPanel) sender).DataContext;
            graphElement.Selected();
        }

        /// <summary>
        /// Counterpart of the mouse-enter handler: calls UnSelected on the same element when the
        /// pointer leaves.
        /// </summary>
        private void UIElement_OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            GraphElement graphElement = (GraphElement) ((StackPanel) sender).DataContext;
            graphElement.UnSelected();
        }

        /// <summary>
        /// Replaces each selected object's TurnPools with a new list made from the pools selected
        /// in the list, so every selected object ends up with the same set; a pool that was held by
        /// only some of them becomes held by all after any change.
        /// </summary>
        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView source = (ListView) sender;
            var items = source.SelectedItems;
            // Nothing is written when the graph is not a MachinationsGraph.
            if (IsMachinationsGraph)
            {
                SelectedObjects.ForEach(selected => selected.GetModelElement().TurnPools = items.Cast<Pool>().ToList());
            }
        }
    }
}
