/*
 * A WPF user control that runs a simulation graph and lets the user browse its history. Initialize
 * must be called before Start. Start creates the StatusHandler, which records one snapshot per
 * step, and resets the run. In non-turn-based modes a DispatcherTimer then advances the graph one
 * turn per tick. In turn-based mode the arrow buttons move Step, which restores a stored snapshot
 * or plays a new turn, and a filtered view of the graph's action log follows the Show flags.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Machinations.Annotations;
using Machinations.FromFlash.graph;
using Machinations.FromFlash.machinations.model;
using Machinations.Log;
using Machinations.Status;

namespace Machinations.WPF
{
    /// <summary>
    /// Interaction logic for SimulationControl.xaml
    /// </summary>
    public partial class SimulationControl : UserControl, INotifyPropertyChanged
    {
        
        #region Fields
        
        /// <summary>
        /// Null until the first Start, so the Step setter, the step buttons and the timer tick need
        /// Start to have run.
        /// </summary>
        private StatusHandler m_statusHandler;
        private DispatcherTimer m_timer;
        private MachinationsGraph m_graph;
        /// <summary>
        /// How many right-button steps JumpForwardClick attempts; Reset sets it to 10.
        /// </summary>
        private int m_jumpForward;
        /// <summary>
        /// The log entry currently highlighted, kept so its highlight can be cleared when the list
        /// selection moves.
        /// </summary>
        private ActionLog m_lastSelected;

        /// <summary>
        /// An entry is shown only when both its mode flag and its element-class flag are true. With
        /// these defaults that means interactive actions on pools, sources or converters.
        /// </summary>
        private bool m_showAutomatic = false;
        private bool m_showInteractive = true;
        private bool m_showOnStart = false;
        private bool m_showPassive = false;
        private bool m_showPools = true;
        private bool m_showSources = true;
        private bool m_showConverters = true;
        private bool m_showOthers = false;
        #endregion
        
        #region Constructors

        public SimulationControl()
        {
            InitializeComponent();
            // Each tick calls TimerOnTick; the interval is left to whoever uses the Timer
            // property.
            m_timer = new DispatcherTimer();
            m_timer.Tick += TimerOnTick;
        }

        #endregion
        #region Methods

        public void Initialize(MachinationsGraph graph, PaintingCanvas paintingCanvas)
        {
            m_graph = graph;
            // TimeMode reads from m_graph, which was null until now, so bindings are told to read
            // it again.
            OnPropertyChanged("TimeMode");
            paintingCanvas.ModelClick += OnInterAction;
            m_graph.EndChanged += () =>
            {
                OnPropertyChanged("Ended");
                OnPropertyChanged("EndText");
            };

            // This is the default view of the log's collection, so the filter below also applies
            // to any other binding that uses the default view of that collection.
            Actions = CollectionViewSource.GetDefaultView(m_graph.Log.Actions);
            Actions.Filter = o =>
            {
                var actionLog = (ActionLog) o;
                bool show;
                switch (actionLog.Mode)
                {
                    case ActivationMode.Automatic:
                        show = m_showAutomatic;
                        break;
                    case ActivationMode.Interactive:
                        show = m_showInteractive;
                        break;
                    case ActivationMode.OnStart:
                        show = m_showOnStart;
                        break;
                    case ActivationMode.Passive:
                        show = m_showPassive;
                        break;
                    default:
                        // A mode outside the four handled here throws during filtering rather than
                        // being hidden.
                        throw new ArgumentException();
                }

                if (!show)
                    return false;

                // Reached only when the mode flag allowed the entry. For example, an automatic
                // pool action shows only if ShowAutomatic and ShowPools are both true, and any
                // class other than the three listed falls under ShowOthers.
                switch (actionLog.ElementClass)
                {
                    case NodeClass.Converter:
                        return m_showConverters;
                    case NodeClass.Pool:
                        return m_showPools;
                    case NodeClass.Source:
                        return m_showSources;
                    default:
                        return m_showOthers;
                }
            };
        }

        #endregion
        #region Properties

        /// <summary>
        /// Reports Asynchronous until Initialize supplies a graph.
        /// </summary>
        public TimeMode TimeMode => m_graph?.TimeMode ?? TimeMode.Asynchronous;

        public int LastStep => m_statusHandler?.LastRecord ?? 0;

        public DispatcherTimer Timer { get => m_timer; set => m_timer = value; }

        /// <summary>
        /// Setting a new value restores that step's snapshot. InhibitionChange is held true while
        /// each element reapplies its inhibited state and pool turns, then cleared. The value is
        /// not clamped, so callers keep it between 0 and LastStep; an unchanged value does nothing.
        /// </summary>
        public int Step
        {
            get => m_graph?.Step ?? 0;
            set
            {
                if (m_graph.Step == value)
                    return;
                m_graph.Step = value;
                m_graph.InhibitionChange = true;
                m_statusHandler.RestoreStatus(m_graph.Step);
                m_graph.Elements.ForEach(e =>
                {
                    e.InhibitedChangeApply();
                    e.TurnPoolsApply();
                });
                m_graph.InhibitionChange = false;
                SliderMoved();
            }
        }

        public int JumpForward
        {
            get => m_jumpForward;
            set
            {
                if (m_jumpForward == value)
                    return;
                m_jumpForward = value;
                OnPropertyChanged();
            }
        }

        public ILog Log => m_graph?.Log;

        public ICollectionView Actions { get; private set; }
        /// <summary>
        /// Each Show setter ignores an unchanged value and otherwise re-runs the filter. They must
        /// not be set before Initialize, because Actions is still null then.
        /// </summary>
        public bool ShowAutomatic
        {
            get => m_showAutomatic;
            set
            {
                if (m_showAutomatic == value)
                    return;
                m_showAutomatic = value;
                ActionsRefresh();
            }
        }

        public bool ShowInteractive
        {
            get => m_showInteractive;
            set
            {
                if (m_showInteractive == value)
                    return;
                m_showInteractive = value;
                ActionsRefresh();
            }
        }

        public bool ShowOnStart
        {
            get => m_showOnStart;
            set
            {
                if (m_showOnStart == value)
                    return;
                m_showOnStart = value;
                ActionsRefresh();
            }
        }

        public bool ShowPassive
        {
            get => m_showPassive;
            set
            {
                if (m_showPassive == value)
                    return;
                m_showPassive = value;
                ActionsRefresh();
            }
        }

        public bool ShowPools
        {
            get => m_showPools;
            set
            {
                if (m_showPools == value)
                    return;
                m_showPools = value;
                ActionsRefresh();
            }
        }

        public bool ShowSources
        {
            get => m_showSources;
            set
            {
                if (m_showSources == value)
                    return;
                m_showSources = value;
                ActionsRefresh();
            }
        }

        public bool ShowConverters
        {
            get => m_showConverters;
            set
            {
                if (m_showConverters == value)
                    return;
                m_showConverters = value;
                ActionsRefresh();
            }
        }

        public bool ShowOthers
        {
            get => m_showOthers;
            set
            {
                if (m_showOthers == value)
                    return;
                m_showOthers = value;
                ActionsRefresh();
            }
        }


        /// <summary>
        /// Refresh re-evaluates the filter for every entry, and the Actions notification makes
        /// bound lists read the view again.
        /// </summary>
        private void ActionsRefresh()
        {
            Actions.Refresh();
            OnPropertyChanged("Actions");
        }

        public StatusHandler StatusHandler => m_statusHandler;

        public bool Ended => m_graph != null && m_graph.Ended;

        /// <summary>
        /// EndCondition is appended with no separator; with no graph the text is just the prefix,
        /// because a null string concatenates as empty.
        /// </summary>
        public string EndText => "Game Finished" + m_graph?.EndCondition;

        /// <summary>
        /// True when viewing an earlier step, since the recorded step can be replayed, or when at
        /// the last step and the graph allows skipping a turn. For example, Step 3 with LastStep 5
        /// gives true.
        /// </summary>
        public bool CanRightClick
        {
            get { return Step != LastStep || m_graph?.CanSkipTurn == true; }
        }

        #endregion
        #region Start Stop Reset

        /// <summary>
        /// The handler and its LastRecordChanged subscription are created only once, so later
        /// Starts reuse them without subscribing twice.
        /// </summary>
        public void Start()
        {
            if (m_statusHandler == null)
            {
               m_statusHandler = new StatusHandler(m_graph);
                m_statusHandler.LastRecordChanged+= () =>
               {
                   OnPropertyChanged("LastStep");
                   OnPropertyChanged("Step");
               };
            }
            Reset();
            if (TimeMode != TimeMode.TurnBased)
            {
                m_timer.Start();
            }
            else
            {
                Step = 0;
            }
        }

        /// <summary>
        /// Only the timer is stopped; a turn-based run never advances on its own.
        /// </summary>
        public void Stop()
        {
            if (TimeMode != TimeMode.TurnBased)
            {
                m_timer.Stop();
            }
        }
        
        /// <summary>
        /// Clears the recorded snapshots and the log, returns the graph to step 0, then notifies
        /// the slider bindings and refreshes the filtered list.
        /// </summary>
        private void Reset()
        {
            JumpForward = 10;
            m_statusHandler.Reset();
            OnPropertyChanged("TimeMode");
            m_graph.Log.Reset();
            m_graph.Step = 0;
            SliderMoved();
            ActionsRefresh();
        }

        #endregion
        #region Tick
        private void TimerOnTick(object sender, EventArgs eventArgs)
        {
            Tick();
        }
        
        /// <summary>
        /// If the user scrolled back, the later history is discarded first, so the new turn
        /// continues from the step being viewed.
        /// </summary>
        void Tick()
        {
            if (m_graph.Running && !m_graph.Ended)
            {
                SetStepAccToSlider();
                m_graph.OneTurnWithoutUserActions();
            }
        }
        #endregion
        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region Slider
        /// <summary>
        /// At the last step this plays a new turn through Tick, if skipping is allowed. Otherwise
        /// it replays the stored next step; for example, Step 2 with LastStep 4 restores step 3 and
        /// runs no turn.
        /// </summary>
        private void OnRightButtonClick(object sender, RoutedEventArgs e)
        {
            if (TimeMode != TimeMode.TurnBased) return;
            if (Step == LastStep)
            {
                if (m_graph.CanSkipTurn)
                    Tick();
            }
            else
            {
                Step = Step + 1;
            }
            SliderMoved();
        }

        /// <summary>
        /// Going back uses the Step setter, so the previous snapshot is restored; nothing happens
        /// at step 0.
        /// </summary>
        private void OnLeftButtonClick(object sender, RoutedEventArgs e)
        {
            if (TimeMode != TimeMode.TurnBased) return;
            if (Step > 0)
            {
                Step--;
                SliderMoved();
            }
        }

        private void SliderMoved()
        {
            OnPropertyChanged("Step");
            OnPropertyChanged("CanRightClick");
        }
        #endregion
        #region OnInterAction

        /// <summary>
        /// A click on the model counts as a user action taken at the viewed step, so later history
        /// is cut before the log view is refreshed.
        /// </summary>
        void OnInterAction(MachinationsNode machinationsNode)
        {
            SetStepAccToSlider();
            OnPropertyChanged("Log");
        }

        /// <summary>
        /// Only acts when viewing an earlier step. It zeroes ActionsThisTurn, drops statuses after
        /// Step and deletes log entries from Step on. For example, Step 3 with LastStep 7 keeps
        /// statuses up to 3.
        /// </summary>
        private void SetStepAccToSlider()
        {
            if (Step != LastStep)
            {
                m_graph.ActionsThisTurn = 0;
                m_statusHandler.RemoveStatusesAfter(Step);
                m_graph.Log.DeleteFrom(Step);
            }
        }
        #endregion
        #region JumpForward

        /// <summary>
        /// The old entry is deselected before the new one is selected, and an empty selection
        /// leaves m_lastSelected null.
        /// </summary>
        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            m_lastSelected?.Select(false);
            var source = (ListView)sender;
            m_lastSelected = (ActionLog)source.SelectedItem;
            m_lastSelected?.Select(true);
        }

        /// <summary>
        /// CanDoEvents is off while the loop steps. The loop stops early once CanRightClick is
        /// false; for example, JumpForward 10 at Step 5 with LastStep 8 and no skipping moves three
        /// steps.
        /// </summary>
        private void JumpForwardClick(object sender, RoutedEventArgs e)
        {
            m_graph.CanDoEvents = false;
            for (var i = 0; i < JumpForward; i++)
            {
                if (!CanRightClick)
                {
                    break;
                }

                OnRightButtonClick(sender, e);
            }
            m_graph.CanDoEvents = true;
        }
        #endregion
    }
}
