/*
 * Code-behind of the tool palette: tracks which toggle button is the active tool, keeps only one
 * checked at a time, maps function keys to tools and builds the graph element the active tool
 * inserts. Mouse clicks and key presses both end in GraphButtonChange, which records the new tool
 * and raises ButtonPressed so the listener can ask CreateElement for the element to insert.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Machinations.Annotations;
using Machinations.FromFlash.graph;

namespace Machinations {
    public partial class GraphControl : INotifyPropertyChanged {
        private ToggleButton m_toggledButton;
        public Action ButtonPressed;
        public Action SelectAllPressed;
        private readonly Dictionary<Key, ToggleButton> m_functionKeyButtons;

        public GraphControl() {
            InitializeComponent();
            // F1 and F10 to F12 all pick the selection button; no other key is in the table, so
            // SetButton must only receive keys listed here.
            m_functionKeyButtons = new Dictionary<Key, ToggleButton> {
                { Key.F1, SelectButton },
                { Key.F2, PoolButton },
                { Key.F3, GateButton },
                { Key.F4, ResourceConnectionButton },
                { Key.F5, StateConnectionButton },
                { Key.F6, SourceButton },
                { Key.F7, DrainButton },
                { Key.F8, ConverterButton },
                { Key.F9, TraderButton },
                { Key.F10, SelectButton },
                { Key.F11, SelectButton },
                { Key.F12, SelectButton },
            };
        }

        public ToggleButton ToggledButton => m_toggledButton;

        private void GraphButtonsClick(object sender, RoutedEventArgs e) {
            GraphButtonChange(sender as ToggleButton);
        }

        public void GraphButtonChoose(ToggleButton tb) {
            // Checking the button first makes GraphButtonChange take its activating branch.
            tb.IsChecked = true;
            GraphButtonChange(tb);
        }

        public void GraphButtonUncheck() {
            if (m_toggledButton != null) {
                m_toggledButton.IsChecked = false;
                // The notification carries the button's Name as the property name.
                OnPropertyChanged(m_toggledButton.Name);
                m_toggledButton = null;
            }
        }

        private void GraphButtonChange(ToggleButton tb) {
            // Non-toggle senders and a click on the already active tool are ignored; that click
            // has unchecked the button, so it is checked again to match the active tool.
            if (tb == null) return;
            if (tb == m_toggledButton) {
                tb.IsChecked = true;
                return;
            }

            // A newly checked button first unchecks the previous tool, and only then becomes the
            // active one, before listeners are told.
            if (tb.IsChecked.Value) {
                GraphButtonUncheck();
                m_toggledButton = tb;
                // ProgramControl subscribes here and calls CreateElement, which reads
                // m_toggledButton, so the field must already hold the new tool.
                ButtonPressed();
            } else {
                m_toggledButton = null;
            }
        }

        public bool SelectedTbIsSelect() {
            return m_toggledButton.Name == "SelectButton";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public GraphElement CreateElement() {
            // A Tag that is not a NodeClass gives the enum's default value, so that default stands
            // for "no node" and is never built; a button whose Tag holds neither class yields
            // null.
            var nodeClass = m_toggledButton.Tag as NodeClass? ?? default(NodeClass);
            if (nodeClass != default(NodeClass)) {
                return GraphSymbol.GetNodeFromClass(nodeClass);
            }

            var connectionClass = m_toggledButton.Tag as ConnectionClass? ?? default(ConnectionClass);
            if (connectionClass != default(ConnectionClass)) {
                return GraphConnectionType.GetConnectionFromClass(connectionClass, null);
            }

            return null;
        }

        public void SetButton(Key key) {
            GraphButtonChoose(m_functionKeyButtons[key]);
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e) {
            SelectAllPressed?.Invoke();
        }
    }
}
