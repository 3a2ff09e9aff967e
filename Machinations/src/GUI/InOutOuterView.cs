/*
 * Point view for the outer side of a user component's input or output, exposing its connection
 * lists and its typed model.
 */
using System.Collections.Generic;
using System.Windows;
using Machinations.UserComponents;

namespace Machinations.GUI
{
    public class InOutOuterView : InOutView, IObjectView<OuterInOut>
    {
        public InOutOuterView(OuterInOut inOut) : base(inOut)
        {
        }

        public InOutOuterView(OuterInOut inOut, Point position) : base(inOut)
        {
            Position = position;
        }

        public List<IConnectionView> InputConnections { get { return m_inputConnections; } }
        public List<IConnectionView> OutputConnections { get { return m_outputConnections; } }

        /// <summary>
        /// Ignores move offsets, so group moves leave it in place; Position can still be set
        /// directly.
        /// </summary>
        public override void Move(double deltaX, double deltaY)
        {
        }

        public OuterInOut Model => (OuterInOut) m_inOut;
    }
}
