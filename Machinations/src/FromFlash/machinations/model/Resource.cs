using System.Windows.Media;

namespace Machinations.FromFlash.machinations.model {
	/// <summary>
	/// One resource: its colour and its position. In a pool the position is 0; in a delay it is the
	/// time that remains. Two resources with the same colour and position are equal.
	/// </summary>
	public class Resource {
		readonly Color m_color;
		readonly double m_position;

		public Resource(Color color, double position) {
			m_color = color;
			m_position = position;
		}

		public Color Color {
			get { return m_color; }
		}

		public double Position {
			get { return m_position; }
		}

		public override bool Equals(object obj) {
			var other = obj as Resource;
			return other != null && m_color == other.m_color && m_position == other.m_position;
		}

		public override int GetHashCode() {
			return (m_color.GetHashCode() * 397) ^ m_position.GetHashCode();
		}
	}
}
