/*
 * Keeps an observable list of logged node activations, each stamped with the Step value current
 * when Log is called; the owner sets Step as the simulation advances. DeleteFrom trims the log
 * when going back to an earlier step.
 */
using Machinations.FromFlash.graph;
using Machinations.FromFlash.machinations.model;
using System;
using System.Collections.ObjectModel;
using Machinations.UserComponents;

namespace Machinations.Log
{
    public class SimulationLog : ILog
    {
        private readonly ObservableCollection<ActionLog> m_actions;
        private int m_step;
        public Action OnChanged { get; set; }

        public SimulationLog()
        {
            m_actions = new ObservableCollection<ActionLog>();
        }

        public ObservableCollection<ActionLog> Actions
        {
            get
            {
                return m_actions;
            }
        }

        public int Step
        {
            get { return m_step; }
            set { m_step = value; }
        }

        public void Log(GraphNode node, ActivationMode cause)
        {
            m_actions.Add(new ActionLog(m_step,node,cause));
        }

        /// <summary>
        /// Keeps entries up to step, except interactive ones at step itself; walking backwards lets
        /// RemoveAt run without skipping entries.
        /// </summary>
        public void DeleteFrom(int step)
        {
            for (int i = m_actions.Count - 1; i >= 0; i--)
            {
                if (m_actions[i].Step > step) m_actions.RemoveAt(i);
                else if(m_actions[i].Step == step && m_actions[i].Mode == ActivationMode.Interactive) m_actions.RemoveAt(i);
            }

        }

        public void Reset()
        {
            m_actions.Clear();
        }
    }
}
