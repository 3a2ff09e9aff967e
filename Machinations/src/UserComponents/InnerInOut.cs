/*
 * InOutBase node whose Inner flag is true, stored under the "InnerInOut" XML tag. Once connected,
 * it accepts connections of one direction only. GetGeneralValues copies the position, name and
 * owning component from another instance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Machinations.FromFlash.graph;
using Machinations.FromFlash.machinations.model;

namespace Machinations.UserComponents
{
	public class InnerInOut : InOutBase
	{
		public InnerInOut(IUserComponentSchema userComponent, Point position, int inOutNumber)
            : base(userComponent, position, inOutNumber)
		{
		}

		public InnerInOut(IUserComponentSchema userComponent, Point position, int inOutNumber, bool inputValue)
            : this(userComponent, position, inOutNumber)
		{
			// This presets the direction, and the first connection added overwrites it.
			m_input = inputValue;

		}
        /// <summary>
        /// Leaves the owner null and the number 0 until ReadXml or GetGeneralValues fills them.
        /// </summary>
        public InnerInOut()
        {
        }

        public override NodeClass NodeClass => NodeClass.InnerInOut;

        /// <summary>
        /// Returns the live connection list itself, not a copy.
        /// </summary>
        public List<MachinationsConnection> InnerConnections { get { return m_connections; } }
		public override string InOutType { get { return "InnerInOut"; } }
		protected override bool Inner
		{
			get { return true; }
		}

		protected override bool DirectionChecked(bool directionIn)
		{
            // AddInput passes false and sets m_input to false, so an in-out already holding an
            // input rejects AddOutput, which passes true.
            if (m_connections.Any()) return m_input == directionIn;
			return true;
		}

		public void GetGeneralValues(InnerInOut from)
		{
			Position = from.Position;
			Name = from.Name;
			UserComponent = from.UserComponent;
		}
    }
}
