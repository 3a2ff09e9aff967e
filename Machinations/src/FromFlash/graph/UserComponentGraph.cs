using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using Machinations.UserComponents;

namespace Machinations.FromFlash.graph {
	/// <summary>
	/// Graph holding the inside of one user component.
	/// </summary>
	public class UserComponentGraph : Graph {
		readonly IUserComponentSchema m_userComponent;

		public UserComponentGraph(IUserComponentSchema userComponent) {
			m_userComponent = userComponent;
		}

		public ObservableCollection<InnerInOut> Inputs {
			// Each call returns a new collection, so changes to it do not reach the component.
			get { return new ObservableCollection<InnerInOut>(m_userComponent.InnerInOuts); }
		}

		public IUserComponentSchema Component {
			get { return m_userComponent; }
		}

		public override XmlDocument GenerateXml() {
			SortAndSetIds();
			var document = new XmlDocument();
			var root = document.AppendChild(document.CreateElement("graph"));
			m_elements.ForEach(element => root.AppendChild(element.GenerateXml(document)));
			// The returned document comes from the base method, and the component's inner inputs
			// and outputs that are not among the elements are appended after them.
			var compDoc = base.GenerateXml();
			foreach (var inner in m_userComponent.InnerInOuts.Except(m_elements)) {
				compDoc.DocumentElement.AppendChild(inner.GenerateXml(compDoc));
			}
			return compDoc;
		}
	}
}
