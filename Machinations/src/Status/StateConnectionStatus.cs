using Machinations.FromFlash.machinations.model;

namespace Machinations.Status
{
    /// <summary>
    /// A connection snapshot that also refreshes the connection state when the label is a
    /// condition.
    /// </summary>
    public class StateConnectionStatus : ConnectionStatus
    {
        private int m_state;

        public StateConnectionStatus(StateConnection connection, int step) : base(connection, step)
        {
            m_state = connection.State;
        }

        public override void Restore()
        {
            base.Restore();
            ((StateConnection)m_connection).RestoreState(m_state);

            // The state is assigned to itself only to run the setter after the label values and
            // the state have been restored.
            if(((StateConnection)m_connection).Label.IsCondition()) ((StateConnection)m_connection).State = ((StateConnection)m_connection).State;

        }

        public override bool NeedNewStatus()
        {
            return base.NeedNewStatus() || m_state != ((StateConnection)m_connection).State;
        }
    }
}
