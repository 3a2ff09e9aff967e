/*
 * Places one instance of a card set in a graph: it registers with its Cards object, mirrors that
 * object's inner entry and exit points as outer points, and shows the card picked by the current
 * card number. Its graph, presented elements and inner points come from that card, or from a dummy
 * component with the same points when no card is available. OnCardChanged reloads the card and
 * prepares only the elements it newly adds, and XML keeps the set's name, id, instance number and
 * card number.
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
    public class CardInstance : UcInstanceBase
    {
        private Cards m_cards;
		private int m_currentCard;
        /// <summary>
        /// The instance number is part of the name and is given to every outer point this instance
        /// creates.
        /// </summary>
        private int m_instanceNumber;
        private UserComponent m_dummyComponent;
        private UserComponent m_card;
        /// <summary>
        /// Latch that is set when the set runs out and cleared once a real card loads again, so
        /// CardsEnded is not repeated.
        /// </summary>
        private bool m_outOfCards;
        /// <summary>
        /// Chains to the one-argument constructor first, so m_cards and m_graph are set before
        /// Instances.Add runs.
        /// </summary>
        public CardInstance(Cards cards, int instanceNumber)
            : this(cards)
        {
			m_cards.Instances.Add(this);
			// Only the first instance added to the set starts on card 1. Later instances keep card
			// 0 and show the dummy until a card is set.
			if (m_cards.Instances.Count == 1)
				m_currentCard = 1;
            m_instanceNumber = instanceNumber;
            // An instance numbered 2 of a set named A is named A2.
            m_name = m_cards.Name + m_instanceNumber;
            foreach (var inner in m_cards.InnerInOuts)
            {
                // Builds one outer point per inner point of the set, copying its position, number
                // and direction.
                var outer = new OuterInOut(m_cards, inner.Position, instanceNumber, inner.InOutNumber, m_cards, inner.Input);
                m_outerInOuts.Add(outer);
            }
        }

	    /// <summary>
	    /// This constructor does not register with Instances; ReadXml does that after loading.
	    /// </summary>
	    public CardInstance(Cards cards)
	    {
		    m_cards = cards;
		    m_graph = m_cards.Graph;
	    }

		public override int CurrentCard {
			get { return m_currentCard; }
			// Reloading with inform true means a ComponentChanged handler must already be
			// attached.
			set
			{
				m_currentCard = value;
				ReloadCard(true);
                OnPropertyChanged("Card");
			}
		}

        /// <summary>
		/// Note: Should likely never be used as anything different than a parameter.
		/// </summary>
        public UserComponent Card {
            get
            {
                // The first read loads the card without raising ComponentChanged.
                if (m_card == null)
                    ReloadCard(false);
                return m_card;
            }
        }

		public void ReloadCard(bool inform)
		{
			// Card 0 means no card is drawn.
			if (m_currentCard == 0) m_card = DummyComponent;
			else
			{
				// A null result means the set has no card for this number; the dummy then stands
				// in.
				m_card = m_cards.GetCardInstance(m_currentCard);
			    if (m_card == null)
			    {
			        m_card = DummyComponent;
			        // CardsEnded fires once when the deck runs out, not on every reload while it
			        // stays empty.
			        if (!m_outOfCards)
			        {
			            m_outOfCards = true;
			            CardsEnded();
			        }
			    }
			    else m_outOfCards = false;
			}

			// Invoke throws if no handler is attached when inform is true.
			if (inform) ComponentChanged.Invoke();
		}

        public UserComponent DummyComponent {
			get
			{
				if (m_dummyComponent == null)
				{
					CreateDummyComponent();
				}
				return m_dummyComponent;
			}
		}

        private void CreateDummyComponent()
	    {
		    m_dummyComponent = new UserComponent();
			// The dummy copies the outer points, so it must be rebuilt whenever they change.
			m_outerInOuts.ForEach(outer => {
				m_dummyComponent.CreateInOut(outer.Position, outer.Input, outer.InOutNumber);
			});
	    }
	    public Cards Cards {
			get { return m_cards; }
			set { m_cards = value; }
		}

		/// <summary>
		/// These delegate to Card, so they follow whichever card is loaded, including the dummy.
		/// </summary>
		public override UserComponentGraph InternalGraph { get { return Card.InternalGraph; } }
		public override IEnumerable<GraphElement> PresentedElements { get { return Card.PresentedElements; } }
		public override UserComponentType Type { get { return UserComponentType.Card;} }
		protected override IEnumerable<InnerInOut> MyInnerInOuts { get { return Card.InnerInOuts; } }
		public override int InstanceNumber { get { return m_instanceNumber; } }
		public override IUserComponentSchema GetUcScheme()
        {
            return m_cards;
        }

        public override bool IsSimilar(IUserComponentInstance model)
        {
            // The count check makes a model with extra points fail even when all of this
            // instance's points match.
            if (OuterInOuts.Count() != model.OuterInOuts.Count())
                return false;
            // Points are matched by number, so order does not matter; two points with the same
            // number make ToDictionary throw.
            var modelOuters = model.OuterInOuts.ToDictionary(outer => outer.InOutNumber);
            foreach (var outer in m_outerInOuts)
            {
                OuterInOut modelOuter;
                if (!modelOuters.TryGetValue(outer.InOutNumber, out modelOuter)
                    || !outer.IsSimilar(modelOuter))
                    return false;
            }
            return true;
        }

        public override void UpdateOuters()
        {
            // Syncs with the set by number. With outer points 1, 2, 3 and inner points 2, 3, 4,
            // points 2 and 3 are updated, 4 is added and 1 is removed.
            var outers = m_outerInOuts.ToDictionary(outer => outer.InOutNumber);
            foreach (var newInner in Cards.InnerInOuts)
            {
                OuterInOut outer;
                if (!outers.TryGetValue(newInner.InOutNumber, out outer))
                {
                    outer = new OuterInOut(Cards, newInner.Position, m_instanceNumber, newInner.InOutNumber, m_cards, newInner.Input) { Name = newInner.Name };
                    m_outerInOuts.Add(outer);
                }
                else outer.UpdateFields(newInner);
            }
            var innerNumbers = new HashSet<int>(Cards.InnerInOuts.Select(inner => inner.InOutNumber));
            m_outerInOuts.RemoveAll(outer => !innerNumbers.Contains(outer.InOutNumber));

            // Rebuilt because the old dummy copied the outer points as they were before.
            CreateDummyComponent();
        }


        public override void AppendToGraph(Graph graph)
        {
            m_graph = graph;
			graph.AddElement(this);
            // The deck is added to the graph once, however many instances are placed.
            if (!graph.UserComponents.Contains(m_cards))
            {
                graph.UserComponents.Add(m_cards);
                m_cards.Graph = graph;
            }
            // Every outer point is added to the graph as well as the instance itself.
            m_outerInOuts.ForEach(graph.AddElement);
        }

        public override void AddLoadedOuterInOut(OuterInOut inOut)
        {
            m_outerInOuts.Add(inOut);
            inOut.UserComponent = Cards;
        }

        #region Generating XML

        public override XmlElement GenerateXml(XmlDocument document, XmlElement element = null)
        {
            if (element == null)
            {
                element = document.CreateElement("CardInstance");
            }
            // The base writes its part first, then the set's and this instance's attributes are
            // added.
            element = base.GenerateXml(document, element);

            element.SetAttribute("name", this.m_cards.Name);
            element.SetAttribute("created", this.m_cards.Created.ToString());
            element.SetAttribute("instanceNumber", m_instanceNumber.ToString());
            element.SetAttribute("currentCard", m_currentCard.ToString());
            element.SetAttribute("CardsId", this.m_cards.UcId + "");

            return element;
        }

        public override void ReadXml(XmlElement element)
        {
            base.ReadXml(element);
            // int.Parse throws if either attribute is missing; m_cards must already be set by the
            // constructor.
            m_instanceNumber = int.Parse(element.GetAttribute("instanceNumber"));
            m_currentCard = int.Parse(element.GetAttribute("currentCard"));
            // Loading registers the instance with its deck, just as the constructor does.
            m_cards.Instances.Add(this);
            m_name = m_cards.Name + m_instanceNumber;
        }

        #endregion

        /// <summary>
        /// This actually draws a card from the deck.
        /// </summary>
        public void TakeCard()
        {
            // Reading DummyComponent creates it if needed, so the dummy is never passed to the
            // set.
            if (m_card != DummyComponent) m_cards.TakeCard(m_card);
        }

        /// <summary>
        /// Should be called exclusively after in- and outs have been updated.
        /// This function updates the functioning of the card instance graph.
        /// </summary>
        public void OnCardChanged()
        {
            Zip();
            // Elements present before the reload are kept aside so only those the new card brings
            // in are prepared.
            var prepared = new HashSet<GraphElement>(m_graph.Elements);
            // The card is reloaded between Zip and UnZip, after the existing elements are
            // recorded.
            ReloadCard(true);
            UnZip();
            m_graph.Elements
                .Where(e => !prepared.Contains(e))
                .OfType<IPreparable>()
                .ToList()
                .ForEach(it => it.Prepare(true));
            ComponentChanged();
        }


        private void CardsEnded()
        {
            // Each non-inhibited resource output produces using its own colour, and each state
            // output fires. Outputs of any other type are skipped.
            m_outputs.ForEach(output =>
            {
                ResourceConnection resConnection = output as ResourceConnection;
                if (resConnection != null && !resConnection.Inhibited)
                    resConnection.Produce(resConnection.Color, resConnection.Color);
                StateConnection stateConnection = output as StateConnection;
                stateConnection?.Fire();
            });
        }
    }
}
