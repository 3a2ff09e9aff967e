/*
 * Saves the numeric values of a connection's label at a given step. It can restore them and raise
 * a change notification, or report whether the label's current values differ from the saved ones.
 */
using System.Linq;
using Machinations.FromFlash.machinations.model;


namespace Machinations.Status
{
    public class ConnectionStatus : IElementStatus
    {
        private readonly double[] m_values;
        /// <summary>
        /// Protected so that a subclass can cast it to a more specific connection type.
        /// </summary>
        protected readonly MachinationsConnection m_connection;
        private readonly int m_step;

        public ConnectionStatus(MachinationsConnection connection, int step)
        {
            m_connection = connection;
            m_values = connection.Label.Save();
            m_step = step;
        }

        public int Step => m_step;

        public virtual void Restore()
        {
            m_connection.Label.Restore(m_values);
            m_connection.OnChanged("Status restored", null);
        }

        public virtual bool NeedNewStatus()
        {
            // SequenceEqual compares the arrays element by element in order. Arrays of different
            // length therefore also count as changed.
            return !m_values.SequenceEqual(m_connection.Label.Save());
        }
        
    }
}
