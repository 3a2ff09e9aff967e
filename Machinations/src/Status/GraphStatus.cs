/*
 * Records whether a graph has ended and under which end condition. It takes the step from the
 * graph itself instead of a parameter, and it can put both values back or report that either one
 * has changed.
 */
using Machinations.FromFlash.machinations.model;

namespace Machinations.Status
{
    class GraphStatus : IElementStatus
    {
        private readonly bool m_ended;
        private readonly string m_endCondition;
        private readonly MachinationsGraph m_graph;
        private readonly int m_step;

        public GraphStatus(MachinationsGraph graph)
        {
            m_ended = graph.Ended;
            m_endCondition = graph.EndCondition;
            m_graph = graph;
            m_step = m_graph.Step;
        }

        public int Step => m_step;

        public void Restore()
        {
            m_graph.EndCondition = m_endCondition;
            m_graph.Ended = m_ended;
        }

        public bool NeedNewStatus()
        {
            // A saved null condition counts as unchanged only while the live condition is also
            // null. Otherwise the strings are compared with Equals.
            return m_graph.Ended != m_ended || (m_endCondition != null ? !m_endCondition.Equals(m_graph.EndCondition) : m_graph.EndCondition != null);
        }
    }
}
