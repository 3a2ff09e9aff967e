using Machinations.FromFlash.machinations.model;
using System.Windows;
using System.Windows.Media;

namespace Machinations.GUI
{
    /// <summary>
    ///     Class representing state connection in user interface.
    /// </summary>
    public class StateConnectionView : ConnectionView
    {
        /// <summary>
        ///     Constructor of state connection user interface wrapper.
        /// </summary>
        /// <param name="connection">State connection being wrapped.</param>
        /// <param name="startingPoint">Point where the connection begins.</param>
        public StateConnectionView(StateConnection connection, Point? startingPoint) : base(connection, startingPoint)
        {
            // Dash pattern of 4 units drawn and 2 left blank, scaled by the stroke thickness.
            m_polyline.StrokeDashArray = DoubleCollection.Parse("4,2");
        }
    }
}
