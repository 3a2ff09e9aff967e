/*
 * User component template driven by a Cards object. Its in-outs are created by Cards, and a
 * density value, 1 by default, is saved as the "density" XML attribute next to the base template
 * data. After the internal graph is loaded, AddInOutsAfterLoad reconciles the template's in-outs
 * with the InnerInOut nodes found in that graph, matching them by in-out number.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using Machinations.FromFlash.graph;
using Machinations.FromFlash.machinations.model;
using Machinations.GUI;

namespace Machinations.UserComponents
{
    public sealed class CardTemplate : UserComponent
    {
        public int m_density;
        public Cards m_cards;
        public CardTemplate(List<InnerInOut> inAndOuts, Cards cards) : base(inAndOuts)
        {
        	m_cards = cards;
	        m_density = 1;
        }
		public CardTemplate(List<InnerInOut> inAndOuts, XmlElement element, Cards cards) : this(inAndOuts, cards)
		{
			// This runs after the chained constructor, so m_cards and the default density are set
			// before reading, and a stored density then overrides 1.
			ReadXml(element);
		}

        public int Density
        {
            get { return m_density; }
            set { m_density = value; }
        }

        public override XmlElement GenerateXmlTemplate(XmlDocument document)
        {
            var element = base.GenerateXmlTemplate(document);
            element.SetAttribute("density", "" + m_density);
            return element;
        }

        public override void ReadXml(XmlElement element)
        {
            ReadXmlTemplate(element);
            // int.Parse throws if the attribute is absent or not an integer, so template XML must
            // carry a density.
            m_density = int.Parse(element.GetAttribute("density"));
        }

        public override InnerInOut CreateInOut(Point position, bool? input = null, int? inOutNumber = null)
        {
            // Only the position and direction reach Cards; inOutNumber is not passed on.
            return m_cards.CreateInOut(position, input);
        }

        protected override void AddInOutsAfterLoad()
        {
            // ToDictionary throws on duplicate in-out numbers. Example: template numbers {1,2,3}
            // and loaded numbers {2,4}: the loaded 2 replaces the template's in-out, 4 is
            // disposed, and 1 and 3 are added to the graph afterwards.
            var cardInOuts = InnerInOuts.ToDictionary(inOut => inOut.InOutNumber);
            var loadedInOuts = InternalGraph.Elements.OfType<InnerInOut>().ToList();
            loadedInOuts.ForEach(inOut =>
            {
                var number = inOut.InOutNumber;
                if (cardInOuts.ContainsKey(number))
                {
                    SwitchInOut(cardInOuts[number], inOut);
                    cardInOuts.Remove(number);
                }
                else
                {
                    // Connections without points get the in-out's position as a point before it is
                    // disposed, so they keep a point where it stood.
                    foreach (var connection in inOut.InnerConnections.Where(c => c.Points.Count == 0))
                    {
                        connection.Points.Add(inOut.Position);
                    }
                    inOut.Dispose();
                }
            });
            foreach (var element in cardInOuts.Values)
            {
                InternalGraph.AddElement(element);
            }
        }

        private void SwitchInOut(InnerInOut cardInOut, InnerInOut loadedInOut)
        {
            loadedInOut.GetGeneralValues(cardInOut);
            // The loaded in-out takes the template one's position, name, owner and list index, so
            // the order is kept; IndexOf returns -1 if cardInOut is absent, and RemoveAt then
            // throws.
            var index = m_innerInOuts.IndexOf(cardInOut);
            m_innerInOuts.RemoveAt(index);
            m_innerInOuts.Insert(index, loadedInOut);
        }

    }
}
