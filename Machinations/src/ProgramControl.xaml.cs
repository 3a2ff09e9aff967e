/*
 * Top-level control that ties the graph, the painting canvas, the tool palette, the user-component
 * palette and the simulation control together. Initialize must run once before members that use
 * the graph or canvas; it gives the graph a fresh SimulationLog and wires the canvas events. The
 * run button switches between editing and simulating, saving the diagram first when autosave is
 * on, and the file buttons save, open or import XML diagrams. Picking a tool and picking a user
 * component clear each other, so only one source decides what the canvas inserts next.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Machinations.Annotations;
using Machinations.FromFlash.machinations.model;
using Machinations.Log;
using Machinations.UserComponents;
using Microsoft.Win32;
using Button = System.Windows.Controls.Button;
using ComponentsSettings = Machinations.WPF.ComponentsSettings;
using PaintingCanvas = Machinations.WPF.PaintingCanvas;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;
using SimulationControl = Machinations.WPF.SimulationControl;
using UserComponentControlView = Machinations.WPF.UserComponentControlView;

namespace Machinations {
    public partial class ProgramControl : INotifyPropertyChanged {
        private MachnationsSettings m_settings = new MachnationsSettings();
        private PaintingCanvas m_paintingCanvas;
        private MachinationsGraph m_graph;

        public ProgramControl() {
            InitializeComponent();
            UserComponents.ReloadComponents();
            UserComponents.ButtonChecked += UserComponentChosen;
            GraphControl.ButtonPressed += GraphControlButtonPressed;
            // Simulation steps are timed at one second per tick.
            MySimulationControl.Timer.Interval = new TimeSpan(0, 0, 1);
        }

        public System.Windows.Threading.DispatcherTimer Timer => MySimulationControl.Timer;

        private bool m_timerTicking;

        public bool TimerTicking {
            get { return m_timerTicking; }
            set { m_timerTicking = value; }
        }

        /// <summary>
        /// Created with the control, before the palette loads. Construction reads settings.txt, or
        /// creates it if missing.
        /// </summary>
        public MachnationsSettings Settings {
            get {
                if (m_settings == null) m_settings = new MachnationsSettings();
                return m_settings;
            }
        }

        public bool Running {
            get {
                // Before Initialize there is no graph, so the control reports that it is not
                // running, which MainWindow's key handling relies on.
                if (m_graph == null) return false;

                return m_graph.Running;
            }
            set {
                m_graph.Running = value;
                OnPropertyChanged();
            }
        }

        public void Initialize(MachinationsGraph graph, PaintingCanvas paintingCanvas) {
            m_graph = graph;
            m_graph.Log = new SimulationLog();
            MySimulationControl.Initialize(m_graph, paintingCanvas);
            // The two handlers run in subscription order, so the palette reloads its components
            // before the canvas's schema list is rebuilt from it.
            paintingCanvas.ComponentsChanged += UserComponents.ReloadComponents;
            paintingCanvas.ComponentsChanged += () => { AddSchemasToGraph(paintingCanvas); };
            // This first call fills the schema list before any change event arrives.
            AddSchemasToGraph(paintingCanvas);
            paintingCanvas.CreatedCardsChanged += CreatedCardsChanged;
            m_paintingCanvas = paintingCanvas;
            ComponentsSettings.Initialize(graph, paintingCanvas);
            GraphControl.SelectAllPressed += paintingCanvas.SelectAll;
        }

        private List<IUserComponentSchema> AddSchemasToGraph(PaintingCanvas paintingCanvas) {
            // User components come first, followed by cards; the returned list is the same one
            // assigned to the canvas.
            return paintingCanvas.Schemas =
                UserComponents.UserComponents.Concat<IUserComponentSchema>(UserComponents.Cards).ToList();
        }

        private void CreatedCardsChanged() {
            UserComponents.CreatedCardsChanged(m_graph.UserComponents);
        }

        private void Restart_OnClick(object sender, RoutedEventArgs e) {
            Reset();
        }

        public void Reset() {
            m_graph.Clear();
            m_paintingCanvas.Reset(null);
            m_paintingCanvas.UnselectObjects();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void RunButtonClick(object sender, RoutedEventArgs e) {
            if (!Running) {
                // With autosave on, the diagram is written to lastGraph.xml before each run, so
                // the next start reopens the diagram as it was before this run.
                if (m_settings.AutoSave) {
                    SaveGraph(MachnationsSettings.LastGraph);
                }

                m_paintingCanvas.UnselectObjects();
                RunButton.Content = "Stop";
                RunButton.Background = Brushes.Red;

                m_graph.DoEvents = true;

                MySimulationControl.Start();
                Running = true;

                MySimulationControl.StatusHandler.CreateFirstRecord();
                // The flag is set through the field rather than TimerTicking; both reach the same
                // field, and Space in MainWindow later toggles it.
                m_timerTicking = true;
            } else {
                RunButton.Content = "Start";
                RunButton.Background = Brushes.LightGreen;
                MySimulationControl.Stop();
                m_timerTicking = false;
                // Running is cleared last, after the simulation control has stopped.
                Running = false;
            }
        }

        private void SaveButtonClick(object sender, RoutedEventArgs e) {
            var saveFileDialog = new SaveFileDialog {
                FileName = "Diagram " + DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss"),
                Filter = "Xml documents (.xml)|*.xml"
            };

            if (saveFileDialog.ShowDialog() == true) {
                string fileName = saveFileDialog.FileName;
                SaveGraph(fileName);
            }
        }

        private void SaveGraph(string fileName) {
            var document = m_graph.GenerateXml();
            document.Save(fileName);
        }

        private void OpenButtonClick(object sender, RoutedEventArgs e) {
            // Open and Import share AddData and differ only in the overwrite flag passed to
            // ProgramControlUtils.OpenFile.
            AddData(true);
        }

        private void ImportButtonClick(object sender, RoutedEventArgs e) {
            AddData(false);
        }

        private void UserComponentChosen() {
            // Choosing a user component unchecks the active tool, and GraphControlButtonPressed in
            // turn unchecks the component palette, so the canvas holds one inserted object at a
            // time.
            GraphControl.GraphButtonUncheck();
            m_paintingCanvas.InsertedObject = UserComponents.SelectedComponent;
        }

        private void GraphControlButtonPressed() {
            UserComponents.UncheckButton();
            m_paintingCanvas.InsertedObject = GraphControl.CreateElement();
        }

        private void AddData(bool overwrite) {
            var openFileDialog = new OpenFileDialog {
                Filter = "Xml documents (.xml)|*.xml",
            };

            if (openFileDialog.ShowDialog() == true) {
                ProgramControlUtils.OpenFile(overwrite, openFileDialog.FileName, m_graph, this, m_paintingCanvas,
                    true);
            }
        }

        private void ChangeComponentFolder(object sender, RoutedEventArgs e) {
            using (var folderDialog = new System.Windows.Forms.FolderBrowserDialog() {
                SelectedPath = Path.GetFullPath(Settings.ComponentPath)
            }) {
                var result = folderDialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK) {
                    // Only the settings file changes; the message box tells the user the new
                    // folder applies after a restart, since the running program keeps reading the
                    // old one.
                    Settings.SaveComponentPath(folderDialog.SelectedPath);
                    MessageBox.Show("Změna se projeví až po restartu programu");
                }
            }
        }
    }
}
