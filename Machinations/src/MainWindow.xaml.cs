/*
 * Main window: builds one MachinationsGraph shared by the canvas and the program control, then
 * either reopens the autosaved diagram or starts empty. Key presses go to edit handling (delete,
 * Ctrl zoom, function-key tools) or, while a simulation runs, to pausing and resuming with Space.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;
using Machinations.FromFlash.machinations.model;
using Machinations.UserComponents;
using PaintingCanvas = Machinations.WPF.PaintingCanvas;

namespace Machinations {
    public partial class MainWindow : Window {
        public MainWindow() {
            var graph = new MachinationsGraph();

            // Named controls exist only after InitializeComponent, and the canvas is initialized
            // before ProgramControl, which wires its events to that canvas.
            InitializeComponent();
            PaintingCanvas.Initialize(graph, ProgramControl.GraphControl, ProgramControl.ComponentsSettings);
            ProgramControl.Initialize(graph, PaintingCanvas);

            // With autosave on, the last diagram is reopened; otherwise an empty diagram is
            // started.
            if (ProgramControl.Settings.AutoSave && File.Exists(MachnationsSettings.LastGraph))
                ProgramControlUtils.OpenFile(true, MachnationsSettings.LastGraph, graph, ProgramControl,
                    PaintingCanvas, true);
            else ProgramControl.Reset();
        }

        /// <summary>
        /// Which handler runs depends on ProgramControl.Running, which stays false until a graph
        /// has been assigned.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e) {
            if (ProgramControl.Running) KeyDownRunning(e);
            else KeyDownEdit(e);
        }

        private void KeyDownEdit(KeyEventArgs e) {
            if (e.Key == Key.Delete) {
                PaintingCanvas.Delete();
            } else {
                // Only the left Ctrl key zooms. Each press grows or shrinks both scroll viewer
                // dimensions by 100 and steps the zoom in or out.
                if (Keyboard.IsKeyDown(Key.LeftCtrl)) {
                    if (e.Key == Key.OemPlus || e.Key == Key.Add) {
                        PaintingCanvas.ScrollViewerHeight += 100;
                        PaintingCanvas.ScrollViewerWidth += 100;
                        PaintingCanvas.ZoomValue--;
                        return;
                    }

                    if (e.Key == Key.Subtract || e.Key == Key.OemMinus) {
                        PaintingCanvas.ScrollViewerHeight -= 100;
                        PaintingCanvas.ScrollViewerWidth -= 100;
                        PaintingCanvas.ZoomValue++;
                        return;
                    }
                }

                // Keys accepted by IsFunctionKey choose a tool through GraphControl's key table,
                // which holds F1 to F12.
                if (ProgramControlUtils.IsFunctionKey(e.Key))
                    ProgramControl.GraphControl.SetButton(e.Key);
            }
        }

        private void KeyDownRunning(KeyEventArgs e) {
            // Space toggles TimerTicking; in turn-based mode the timer is not started and only the
            // flag turns true.
            if (e.Key == Key.Space) {
                if (ProgramControl.TimerTicking) {
                    ProgramControl.Timer.Stop();
                    ProgramControl.TimerTicking = false;
                } else {
                    if (ProgramControl.MySimulationControl.TimeMode != TimeMode.TurnBased)
                        ProgramControl.Timer.Start();
                    ProgramControl.TimerTicking = true;
                }
            }
        }
    }
}
