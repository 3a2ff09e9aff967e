/*
 * Keeps a deck of cards built from named XML card templates, along with the inner in/outs that all
 * templates share, and loads and saves it as one XML element or file. ReadXml fills the templates
 * and deck order and then calls GenerateCards to build the deck. Editing works on a single current
 * template (CurrentCard); SaveCurrentTemplate writes it back into the dictionary and keeps the
 * order list in line with its density and name. During a run, instances take cards through
 * TakeCard. The graph's CardsChange event then calls ApplyCardTake, which notifies every
 * CardInstance at most once per pending take.
 */
using System;
using Machinations.Annotations;
using Machinations;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using Machinations.FromFlash.graph;
using Machinations.FromFlash.machinations.model;

namespace Machinations.UserComponents
{
    public class Cards : IUserComponentSchema, IDisposable
    {
        public event Action OnCardsChanged;
        /// <summary>
        /// The deck itself, built by GenerateCards; indices used by GetCardInstance refer to this
        /// list after taken cards are skipped.
        /// </summary>
        private readonly List<UserComponent> m_cards;
        /// <summary>
        /// Template XML keyed by template name; the current template's entry stays stale until
        /// SaveCurrentTemplate runs.
        /// </summary>
        private readonly Dictionary<string, XmlElement> m_cardTemplates;
        private CardTemplate m_currentCard;
        /// <summary>
        /// The key under which the current template is stored in m_cardTemplates and m_order, kept
        /// so a rename made through CurrentCard.Name can be found and replaced on save.
        /// </summary>
        private string m_currentCardUnchangedName;
        private readonly XmlDocument m_xMlDocument;
        private string m_name;
        private readonly List<InnerInOut> m_innerInOuts;
        private readonly List<IUserComponentInstance> m_instances;

        /// <summary>
        /// Template names, one entry per card, in deck order; with shuffle off it alone decides the
        /// deck.
        /// </summary>
        private List<string> m_order;

        private int m_nextInOutNumber;
        /// <summary>
        /// Set by TakeCard and cleared by ApplyCardTake, Zip and UnZip, so several takes before a
        /// CardsChange event raise only one notification.
        /// </summary>
        private bool m_needChangeCard;

        private readonly Dictionary<UserComponent, bool> m_takenCards;
        private bool m_zipped;
        private Graph m_graph;

        public Cards()
        {
            m_innerInOuts = new List<InnerInOut>();
            m_cards = new List<UserComponent>();
            m_cardTemplates = new Dictionary<string, XmlElement>();
            m_instances = new List<IUserComponentInstance>();
            m_xMlDocument = new XmlDocument();
            m_nextInOutNumber = 0;
            m_order = new List<string>();
            m_shuffle = true;

            m_takenCards = new Dictionary<UserComponent, bool>();
        }

        /// <summary>
        /// Both loading constructors need at least one template element, since First throws on an
        /// empty dictionary.
        /// </summary>
        public Cards(string fileName) : this()
        {
            m_xMlDocument.Load(fileName);
            ReadXml(m_xMlDocument.DocumentElement);
            ChooseActiveTemplate(m_cardTemplates.Keys.First());
        }

        public Cards(XmlElement element) : this()
        {
            ReadXml(element);
            ChooseActiveTemplate(m_cardTemplates.Keys.First());
        }

        public Graph Graph
        {
            get { return m_graph; }
            // The setter subscribes to CardsChange and Dispose unsubscribes; the value must be a
            // MachinationsGraph or the cast throws.
            set
            {
                m_graph = value;
                ((MachinationsGraph) m_graph).CardsChange += ApplyCardTake;
            }
        }

        public CardTemplate CurrentCard
        {
            get { return m_currentCard; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public int UcId { get; set; }

        public string NameDate
        {
            // Uses a 12-hour clock ("hh"), the same format SameSchema compares.
            get { return Name + " " + Created.ToString("MMdd_hhmmss"); }
        }

        public string FileName
        {
            get { return Name + "Deck" + Created.ToString("MMdd_hhmmss") + ".xml"; }
        }

        public IEnumerable<InnerInOut> InnerInOuts
        {
            get { return m_innerInOuts; }
        }

        public List<string> TemplateNames
        {
            get { return m_cardTemplates.Keys.ToList(); }
        }

        public IEnumerable<string> ActualTemplateNames
        {
            // Replaces the stored key of the current template with its possibly edited name,
            // appended at the end; e.g. keys Card0, Card1 with Card0 renamed to Ace give Card1,
            // Ace.
            get
            {
                var templateNames = TemplateNames;
                templateNames.Remove(m_currentCardUnchangedName);
                templateNames.Add(CurrentCard.Name);
                return templateNames;
            }
        }

        public int CardsCount
        {
            get { return m_cards.Count; }
        }

        public Dictionary<UserComponent, bool> TakenCards
        {
            get { return m_takenCards; }
        }

        public bool Shuffle
        {
            get { return m_shuffle; }
            set { m_shuffle = value; }
        }

        public List<string> Order
        {
            get { return m_order; }
            set { m_order = value; }
        }

        public void SaveToComponentsFolder()
        {
            // The shared document is emptied first, so the file holds only this freshly generated
            // element; the file name carries the Created stamp.
            m_xMlDocument.RemoveAll();
            m_xMlDocument.AppendChild(GenerateXmlTemplate(m_xMlDocument));

            m_xMlDocument.Save(MachinationsVariables.ComponentsDirectory + @"\" + FileName);
        }

        public IUserComponentInstance GetNewUcInstance(IUserComponentInstance previousInstance = null)
        {
            // A card instance keeps its number when replaced; anything else gets the lowest free
            // number.
            if (previousInstance == null || previousInstance.Type != UserComponentType.Card)
                return new CardInstance(this, GetNewInstanceNumber());
            return new CardInstance(this, previousInstance.InstanceNumber);
        }

        public IUserComponentInstance GetInstance(int instanceNumber)
        {
            // Single throws if no instance, or more than one, has this number.
            return m_instances.Single(instance => instance.InstanceNumber == instanceNumber);
        }

        public void UpdateOuters()
        {
            // Rebuilds the deck first (reshuffled when Shuffle is on) so instances update against
            // the new cards.
            GenerateCards();
            m_instances.ForEach(i => i.UpdateOuters());
        }

        public IEnumerable<IUserComponentInstance> GetInstances()
        {
            return m_instances;
        }

        public void GenerateNewVersion()
        {
            // The round trip through the string form drops sub-second precision, so the value
            // matches what ReadXml later parses from the "created" attribute.
            m_created = DateTime.Parse(DateTime.Now.ToString()); // New version created - set current DateTime
        }

        public XmlElement GenerateXmlTemplate(XmlDocument document)
        {
            var element = document.CreateElement("CardsTemplate");
            element.SetAttribute("name", Name);
            element.SetAttribute("created", m_created.ToString());
            element.SetAttribute("inOutVersion", m_nextInOutNumber.ToString());
            element.SetAttribute("shuffle", m_shuffle.ToString());
            // generate inOuts
            var inOutsElement = document.CreateElement("InOutsElement");
            m_innerInOuts.ForEach(inOut => inOutsElement.AppendChild(inOut.GenerateXml(document)));
            element.AppendChild(inOutsElement);
            // generate card templates
            
            SaveCurrentTemplate();
            
            // The current template was saved just above, so pending edits, renames and density
            // changes are in these values.
            m_cardTemplates.Values.ToList().ForEach(card =>
            {
                element.AppendChild(document.ImportNode(card, true));
            });
            // generate order of cards
            var keys = m_cardTemplates.Keys.ToList();
            // Order is stored as positions of template elements as written here; ReadXml resolves
            // them against the same child order. For example, keys Card0, Card1 and order Card1,
            // Card0, Card1 give "1,0,1".
            var orderIndices = m_order.Select(o => keys.IndexOf(o));

            element.SetAttribute("order", string.Join(",", orderIndices));
            return element;
        }

        public IUserComponentSchema Clone()
        {
            string fileName = null;
            // Prefers the file saved under the current versioned name, then falls back to an
            // unversioned "<Name>Deck.xml".
            if (System.IO.File.Exists(MachinationsVariables.ComponentsDirectory + @"\" + FileName))
                fileName = FileName;
            else if (System.IO.File.Exists(MachinationsVariables.ComponentsDirectory + @"\" + Name + "Deck.xml"))
            {
                fileName = Name + "Deck.xml";
            }

            if (fileName != null)
            {
                try
                {
                    // Loads a fresh copy from disk rather than copying in-memory state.
                    return new Cards(MachinationsVariables.ComponentsDirectory + @"\" + fileName);
                }
                catch (System.IO.FileNotFoundException)
                {
                    MessageBox.Show("Komponentu se nepodařilo načíst");
                    throw;
                }
            }
            // A schema with no file can only be cloned when named InitCards; it starts with one
            // new template.
            if (Name.Equals("InitCards"))
            {
                var component = new Cards {Name = "InitCards"};
                component.CreateCardTemplate(true);
                return component;
            }
            throw new NotSupportedException();
        }

        public void ReadXml(XmlElement element)
        {
            Name = element.GetAttribute("name");
            m_created = element.HasAttribute("created")
                ? DateTime.Parse(element.GetAttribute("created"))
                : DateTime.Now;
            // "inOutCounter" takes precedence over "inOutVersion", which is what
            // GenerateXmlTemplate writes.
            if (element.HasAttribute("inOutCounter"))
            {
                m_nextInOutNumber = int.Parse(element.GetAttribute("inOutCounter"));
            }
            else
            {
                if (element.HasAttribute("inOutVersion"))
                {
                    m_nextInOutNumber = int.Parse(element.GetAttribute("inOutVersion"));
                }
                else m_nextInOutNumber = 0;
            }

            // A missing shuffle attribute means shuffle on.
            m_shuffle = !element.HasAttribute("shuffle") || bool.Parse(element.GetAttribute("shuffle"));
            // read inOuts
            var inOuts = element.ChildNodes[0];
            // The first child element holds the in/outs; each entry is cast to InnerInOut, so
            // another node type throws.
            foreach (XmlElement inOutXml in inOuts.ChildNodes)
            {
                m_innerInOuts.Add((InnerInOut) ProgramControlUtils.ReadNodeXml(inOutXml));
            }
            // read cardTemplates
            bool first = true;
            var orderedNames = new List<string>();
            // Every child after the first is a card template keyed by its name attribute; a
            // repeated name makes Add throw.
            foreach (XmlElement cardXml in element.ChildNodes)
            {
                if (first)
                {
                    first = false;
                    continue;
                }
                string cardName = cardXml.GetAttribute("name");
                m_cardTemplates.Add(cardName, cardXml);
                orderedNames.Add(cardName);
            }
            // read Order
            if (element.HasAttribute("order") && element.GetAttribute("order") != "")
            {
                // Each number is a position among the template elements just read, as written by
                // GenerateXmlTemplate.
                var orderArray = element.GetAttribute("order").Split(',');
                m_order = orderArray.Select(o => orderedNames[int.Parse(o)]).ToList();
            }
            
            // assign inOuts
            m_innerInOuts.ForEach(inOut => inOut.UserComponent = this);
            // In/outs must point back to this schema before cards are built from the templates.
            GenerateCards();
        }

        public void GenerateCards()
        {
            m_cards.Clear();
            m_takenCards.Clear();
            // Shuffled decks hold "density" copies of each template in random order, and m_order
            // is rebuilt from the result. Unshuffled decks take exactly one card per m_order
            // entry, so density is not used here.
            if (m_shuffle)
            {
                foreach (var cardTemplate in m_cardTemplates.Values)
                {
                    int density = int.Parse(cardTemplate.GetAttribute("density"));
                    for (int j = 0; j < density; j++)
                    {
                        m_cards.Add(new UserComponent(cardTemplate));
                    }
                }
                // shuffle cards
                RandomUtils.Shuffle(m_cards);
                // create order
                m_order = m_cards.Select(c => c.Name).ToList();
            }
            else
            {
                m_order.ForEach(templateName => m_cards.Add(new UserComponent(m_cardTemplates[templateName])));
            }
            // Every new card starts untaken.
            m_cards.ForEach(c => m_takenCards.Add(c, false));
        }

        public UserComponentType Type
        {
            get { return UserComponentType.Card; }
        }

        public List<IUserComponentInstance> Instances { get { return m_instances; } }

        private DateTime m_created;
        private bool m_shuffle;

        public DateTime Created
        {
            get { return m_created; }
            set { m_created = value; }
        }

        public InnerInOut CreateInOut(Point position, bool? input = null, int? inOutNumber = null)
        {
            // The counter advances even when an explicit number is given, and past that number,
            // so later automatic numbers stay above it.
            var inOut = new InnerInOut(this, position, inOutNumber ?? m_nextInOutNumber);
            m_nextInOutNumber = Math.Max(m_nextInOutNumber, inOut.InOutNumber) + 1;
            m_innerInOuts.Add(inOut);
            m_currentCard.GetInternalGraph(0, true).AddElement(inOut);
            return inOut;
        }

        public void RemoveInOut(InnerInOut inOut)
        {
            m_innerInOuts.Remove(inOut);
        }

        public void DeleteXmlTemplate()
        {
            System.IO.File.Delete(MachinationsVariables.ComponentsDirectory + @"\" + FileName);
        }

        public void UnZip()
        {
            m_zipped = false;
            m_cards.ForEach(card=>TakenCards[card]=false);
            m_needChangeCard = false;
            SortInstances();
            m_instances.ForEach(instance => instance.UnZip());
        }

        public void Zip()
        {
            m_zipped = true;
            m_cards.ForEach(card => TakenCards[card] = false);
            m_needChangeCard = false;
            m_instances.ForEach(instance =>
            {
                instance.Zip();
                (instance as CardInstance)?.ReloadCard(true);
            });
        }

        /// <summary>
        /// Numbering starts at the current template count and skips taken names; e.g. with Card0
        /// and Card2, the count is 2, Card2 exists, so Card3 is made.
        /// </summary>
        public string CreateCardTemplate(bool choose)
        {
            const string baseName = "Card";
            int i = m_cardTemplates.Count;
            while(TemplateNames.Contains(baseName + i)){i++;}
            var template = new CardTemplate(m_innerInOuts, this) {Name = baseName + i};
            m_cardTemplates.Add(baseName + i, template.GenerateXmlTemplate(m_xMlDocument));
            if (choose)
            {
                ChooseActiveTemplate(baseName + i);
            }
            return baseName + i;
        }

        public void RemoveCardTemplate(string name)
        {
            // Moves to another template first, so the removed one is not saved back afterwards;
            // this needs at least one other template, or First throws.
            if (m_currentCard.Name.Equals(name))
            {
                ChooseActiveTemplate(m_cardTemplates.Keys.First(n => !n.Equals(m_currentCardUnchangedName)));
            }
            m_cardTemplates.Remove(name);
            // Removes every deck entry for the template, not just one.
            m_order.RemoveAll(o => o.Equals(name));
        }

        public void ChooseActiveTemplate(string name)
        {
            if (m_currentCard != null)
            {
                // Selecting the template that is already current is a no-op; otherwise the current
                // edits are saved before the template is replaced.
                if (name.Equals(m_currentCardUnchangedName))
                    return;
                SaveCurrentTemplate();
            }
            m_currentCard = new CardTemplate(m_innerInOuts, m_cardTemplates[name], this);
            m_currentCardUnchangedName = m_currentCard.Name;

        }

        private void SaveCurrentTemplate()
        {
            // Density changes adjust the order list. With an old density of 3 and a new one of 1,
            // delta is 2 and the two last occurrences are removed: the reverse makes Remove hit
            // from the end. With a new density of 5, two names are appended at the end.
            int initialDensity = int.Parse(m_cardTemplates[m_currentCardUnchangedName].GetAttribute("density"));
            int delta = initialDensity - m_currentCard.Density;
            if (delta > 0)
            {
                m_order.Reverse();
                for (int i = 0; i < delta; i++)
                {
                    m_order.Remove(m_currentCardUnchangedName);
                }
                m_order.Reverse();
            }
            else if (delta < 0)
            {
                for (int i = 0; i < -delta; i++)
                {
                    m_order.Add(m_currentCardUnchangedName);
                    
                }
            }

            // A rename moves the dictionary key and rewrites every order entry, so later lookups
            // by the new name work.
            if (m_currentCard.Name != m_currentCardUnchangedName)
            {
                // Update m_cardTemplates
                m_cardTemplates.Remove(m_currentCardUnchangedName);
                // Update m_order
                for (int i = 0; i < m_order.Count; i++)
                {
                    if (m_order[i].Equals(m_currentCardUnchangedName))
                    {
                        m_order[i] = m_currentCard.Name;
                    }
                }
            }
            m_cardTemplates[m_currentCard.Name] = m_currentCard.GenerateXmlTemplate(m_xMlDocument);
            m_currentCardUnchangedName = m_currentCard.Name;
        }

        public bool TrySetCurrentCardName(string value)
        {
            // Fails for any existing template name, including the current template's own stored
            // name.
            if (!TemplateNames.Contains(value))
            {
                CurrentCard.Name = value;
                return true;
            }
            return false;
        }

        [CanBeNull]
        public UserComponent GetCardInstance(int currentCard)
        {
            // The index is 1-based over untaken cards in deck order, and a value past their count
            // gives null; e.g. with cards A, B, C and B taken, 2 returns C.
            var cards = m_cards.Where(c => !TakenCards[c]).ToArray();
            if (currentCard > cards.Length)
            {
                return null;
            }
            return cards[currentCard - 1];
        }

        /// <summary>
        /// Only marks the card; notification waits for ApplyCardTake on the graph's CardsChange
        /// event.
        /// </summary>
        public void TakeCard(UserComponent card)
        {
            m_takenCards[card] = true;
            m_needChangeCard = true;
        }

        public void ApplyCardTake()
        {
            if (m_needChangeCard)
            {
                m_needChangeCard = false;
                CardChanged(true);
            }
        }

        public void Dispose()
        {
            ((MachinationsGraph) m_graph).CardsChange -= ApplyCardTake;
        }
        
        private int GetNewInstanceNumber()
        {
            var ret = 0;
            // Lowest number not in use; e.g. instances 0, 1 and 3 give 2.
            var occupiedNumbers = new HashSet<int>(m_instances.Select(instance => instance.InstanceNumber));
            while (occupiedNumbers.Contains(ret))
            {
                ret++;
            }
            return ret;
        }

        private void SortInstances()
        {
            // Orders instances by their CurrentCard before UnZip unzips each one.
            m_instances.Sort((x, y)=>x.CurrentCard.CompareTo(y.CurrentCard));
        }
        
        public void CardChanged(bool goingDeeper)
        {
            // Notifies card instances front to back, or back to front when goingDeeper, then
            // raises OnCardsChanged once.
            if (!goingDeeper)
                Instances.ForEach(i => (i as CardInstance)?.OnCardChanged());
            else
            {
                for (int i = Instances.Count - 1; i >= 0; i--)
                {
                    (Instances[i] as CardInstance)?.OnCardChanged();
                }
            }
            OnCardsChanged?.Invoke();
        }

        public bool SameSchema(IUserComponentSchema otherSchema)
        {
            // Matches on name, the formatted creation stamp (to the second) and the card type.
            return
                m_name.Equals(otherSchema.Name) &&
                Created.ToString("MMdd_hhmmss")
                    .Equals(otherSchema.Created.ToString("MMdd_hhmmss")) &&
                otherSchema.Type == UserComponentType.Card;
        }

        public bool IsZipped
        {
            get { return m_zipped; }
        }
        public IEnumerable<IUserComponentSchema> GetInnerComponents()
        {
            var list = new List<IUserComponentSchema>();
            foreach (var card in m_cardTemplates.Values)
            {
                // Inner components come from a UserComponent built for each template, with
                // duplicates removed by Distinct.
                var cardToAnalyze = new UserComponent(card);
                list.AddRange(cardToAnalyze.GetInnerComponents());
            }
            return list.Distinct();
        }
    }
}
