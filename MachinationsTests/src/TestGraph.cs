/*
 * Exercises the graph's turn engine and its XML save and load. Most tests build a source feeding a
 * pool through CreateSourcePoolGraph, start it by setting Running, run turns and check the pool
 * count. State connections point at that resource connection to change or block its flow. The load
 * tests write the graph with GenerateXml and read it back through ProgramControlUtils.LoadGraph,
 * either replacing a graph or adding to it, then check element order, types and connection ends.
 * SaveLoadTest round-trips through a file and compares the trees with XMLCompare.
 */
using System.Linq;
using System.Xml;
using Machinations;
using Machinations.FromFlash.machinations.model;
using Machinations.UserComponents;
using NUnit.Framework;

namespace MachinationsTests
{
    public class TestGraph
    {
        [Test]
        public void TestSourceToPool()
        {
            MachinationsGraph graph = CreateSourcePoolGraph(); 
            Pool pool = (Pool)graph.Elements[1];
            Assert.That(pool.ResourceCount == 0);
            // One turn moves one resource from the source to the pool.
            graph.Running = true;
            graph.OneTurnWithoutUserActions();
            Assert.That(pool.ResourceCount == 1);
        }

        [Test]
        public void TestStateConnectionIncrement()
        {
            MachinationsGraph graph = CreateSourcePoolGraph();
            Pool pool = ((Pool)graph.Elements[1]);
            // The state connection targets Elements[2], the source-to-pool resource connection, so
            // the pool's state drives how much that connection carries; each expected total of 1,
            // 3 and 7 is twice the previous count plus one.
            graph.CreateStateConnection(pool, graph.Elements[2], ColorsUtils.InitColor);
            graph.Running = true;
            graph.OneTurnWithoutUserActions();
            Assert.That(pool.ResourceCount == 1);   //1
            graph.OneTurnWithoutUserActions();
            Assert.That(pool.ResourceCount == 3);   //1Sour 1incr 1Sour
            graph.OneTurnWithoutUserActions();
            Assert.That(pool.ResourceCount == 7);   //1Sour 3incr 1Sour
        }

        [Test]
        public void TestConnectionInhibition()
        {
            MachinationsGraph graph = CreateSourcePoolGraph();
            Pool pool = ((Pool)graph.Elements[1]);
            var connection = graph.CreateStateConnection(pool, graph.Elements[2], ColorsUtils.InitColor);
            // The "==0" condition holds only while the pool is empty; after the first turn the
            // pool holds 1, and the test expects the connection to stay blocked so the count stays
            // at 1.
            connection.Label.Text = "==0";
            graph.Running = true;
            graph.OneTurnWithoutUserActions();
            Assert.That(pool.ResourceCount == 1);   //1     1Sour
            graph.OneTurnWithoutUserActions();
            Assert.That(pool.ResourceCount == 1);   //1     1incr ignore
        }

        [Test]
        public void OverrideGraphTest()
        {
            MachinationsGraph graph = CreateSourcePoolGraph(); 
            int initialCount = graph.Elements.Count;
            XmlDocument baseDoc = graph.GenerateXml();
            // With true, the loaded XML replaces the graph's contents, so loading the graph's own
            // save leaves the count unchanged.
            ProgramControlUtils.LoadGraph(true, graph, baseDoc.DocumentElement);
            Assert.That(graph.Elements.Count == initialCount);
        }

        [Test]
        public void TestStartNode()
        {
            MachinationsGraph graph = CreateSourcePoolGraph();
            // Only the source has NodeClass Source in this graph, so Single finds it. A second
            // match, or none, would throw.
            MachinationsNode sourceNode = graph.Elements.OfType<MachinationsNode>().Single(e => e.NodeClass == Machinations.FromFlash.graph.NodeClass.Source);
            // The test expects an OnStart source to fire once when Running turns on and not again
            // on the next turn, so the count stays at 1.
            sourceNode.ActivationMode = ActivationMode.OnStart;
            Pool pool = (Pool)graph.Elements.OfType<MachinationsNode>().Single(e => e.NodeClass == Machinations.FromFlash.graph.NodeClass.Pool);
            Assert.That(pool.Resources.Count == 0);
            graph.Running = true;
            Assert.That(pool.Resources.Count == 1);
            graph.OneTurn();
            Assert.That(pool.Resources.Count == 1);
        }

        [Test]
        public void AddGraphTest()
        {
            MachinationsGraph graph = CreateSourcePoolGraph(); 
            int initialCount = graph.Elements.Count;
            XmlDocument baseDoc = graph.GenerateXml();
            // With false, the loaded elements are appended, so a 3-element graph becomes 6.
            ProgramControlUtils.LoadGraph(false, graph, baseDoc.DocumentElement);
            Assert.That(graph.Elements.Count == 2 * initialCount);
        }

        [Test]
        public void TestAllComponents()
        {
            MachinationsGraph graph = new MachinationsGraph();
            graph.AddElement(new Pool());
            graph.AddElement(new Gate());
            graph.AddElement(new Source());
            graph.AddElement(new Drain());
            // Element 4 is this source-to-drain connection, and the state connection below runs
            // from the pool to it as element 5.
            graph.CreateResourceConnection(graph.Elements[2], graph.Elements[3], ColorsUtils.InitColor);
            graph.CreateStateConnection(graph.Elements[0], graph.Elements[4], ColorsUtils.InitColor);
            graph.AddElement(new Converter());
            graph.AddElement(new Trader());
            graph.AddElement(new Delay());
            graph.AddElement(new EndCondition());
            // The last four nodes are added after the connections, so the saved order mixes nodes
            // and connections; loading must keep that order for the index checks below.
            XmlDocument document = graph.GenerateXml();
            MachinationsGraph loaded = LoadGraph(document);
            Assert.That(loaded.Elements.Count == 10);
            Assert.That(loaded.Elements[0] is Pool);
            Assert.That(loaded.Elements[1] is Gate);
            Assert.That(loaded.Elements[2] is Source);
            Assert.That(loaded.Elements[3] is Drain);
            Assert.That(loaded.Elements[4] is ResourceConnection);
            Assert.That(loaded.Elements[5] is StateConnection);
            Assert.That(loaded.Elements[6] is Converter);
            Assert.That(loaded.Elements[7] is Trader);
            Assert.That(loaded.Elements[8] is Delay);
            Assert.That(loaded.Elements[9] is EndCondition);
            // These counts check that links survive the load: the pool's state connection, the
            // source's resource connection, the drain's incoming connection, and the resource
            // connection as the end of the state connection.
            Assert.That(loaded.Elements[0].Outputs.Count() == 1);
            Assert.That(loaded.Elements[2].Outputs.Count() == 1);
            Assert.That(loaded.Elements[3].Inputs.Count() == 1);
            Assert.That(loaded.Elements[4].Inputs.Count() == 1);
            ResourceConnection resourceConnection = (ResourceConnection)loaded.Elements[4];
            Assert.That(resourceConnection.Start == loaded.Elements[2]);
            Assert.That(resourceConnection.End == loaded.Elements[3]);
            StateConnection stateConnection = (StateConnection)loaded.Elements[5];
            Assert.That(stateConnection.Start == loaded.Elements[0]);
            Assert.That(stateConnection.End == loaded.Elements[4]);
        }

        [Test]
        public void TestBrokenFileLoaded()
        {
            // A connection to an index past the list is kept as failed, without a canvas too.
            var document = CreateSourcePoolGraph().GenerateXml();
            ((XmlElement) document.DocumentElement.LastChild).SetAttribute("end", "9");
            // The last child of the saved document is the connection, whose end now points past
            // the three elements.
            var loaded = LoadGraph(document);
            // All three elements survive, the broken connection included.
            Assert.That(loaded.Elements.Count == 3);

            // A connection to an unsupported node is dropped, and a later turn pool id still
            // names the pool.
            var graph = new MachinationsGraph();
            var turnPool = new Pool { IsTurnPool = true };
            var source = new Source();
            graph.AddElement(new Pool());
            // The connection is created before the turn pool and source are added, so the saved
            // order is pool, connection, turn pool, source.
            graph.CreateResourceConnection(graph.Elements[0], turnPool, ColorsUtils.InitColor);
            graph.AddElement(turnPool);
            graph.AddElement(source);
            source.TurnPools.Add(turnPool);
            document = graph.GenerateXml();
            ((XmlElement) document.DocumentElement.FirstChild).SetAttribute("symbol", "Chart");
            // The first saved node, the plain pool, is now marked with an unsupported symbol;
            // dropping it and its connection leaves the turn pool at index 0 and the source at 1.
            loaded = LoadGraph(document);
            Assert.That(loaded.Elements[1].TurnPools.Single() == loaded.Elements[0]);
        }

        [Test]
        public void SaveLoadTest()
        {
            MachinationsGraph graph = CreateSourcePoolGraph();
            XmlDocument firstDocument = graph.GenerateXml();
            // Writes to the working directory, and each run overwrites the file.
            firstDocument.Save("SaveLoadTest.xml");
            XmlDocument document = new XmlDocument();
            document.Load("SaveLoadTest.xml");
            // XMLCompare ignores letter case in attribute values, so it checks structure and
            // attribute text.
            Assert.That(XMLCompare(firstDocument.DocumentElement, document.DocumentElement));
        }

        /// <summary>
        /// Puts the source at element 0, the pool at 1 and the connection between them at 2; the
        /// tests read these indexes directly.
        /// </summary>
        private static MachinationsGraph CreateSourcePoolGraph()
        {
            MachinationsGraph graph = new MachinationsGraph();
            Source source = new Source();
            graph.AddElement(source);
            Pool pool = new Pool();
            graph.AddElement(pool);
            graph.CreateResourceConnection(source, pool, ColorsUtils.InitColor);
            return graph;
        }


        /// <summary>
        /// Compares two elements recursively: the same attribute count, each attribute of primary
        /// present in secondary with a value equal ignoring case, then the same number of children
        /// compared pairwise by position. Attribute order does not matter because lookup is by
        /// name, but child order does.
        /// </summary>
        private bool XMLCompare(XmlElement primary, XmlElement secondary)
        {
            if (primary.HasAttributes)
            {
                if (primary.Attributes.Count != secondary.Attributes.Count) return false;
                foreach (XmlAttribute attribute in primary.Attributes)
                {
                    if (secondary.Attributes[attribute.Name] == null)
                        return false;
                    if (attribute.Value.ToLower() != secondary.Attributes[attribute.Name].Value.ToLower())
                        return false;
                }
            }
            if (primary.HasChildNodes)
            {
                if (primary.ChildNodes.Count != secondary.ChildNodes.Count)
                    return false;
                for (int i = 0; i <= primary.ChildNodes.Count - 1; i++)
                {
                    // Each child is cast to XmlElement, so the documents must hold only element
                    // children; a text or comment node would throw on the cast.
                    if (!XMLCompare((XmlElement)primary.ChildNodes[i], (XmlElement)secondary.ChildNodes[i]))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Loads into a fresh graph in replace mode, so the result holds only what the document
        /// describes.
        /// </summary>
        private MachinationsGraph LoadGraph(XmlDocument document)
        {
            MachinationsGraph loaded = new MachinationsGraph();
            ProgramControlUtils.LoadGraph(true, loaded, document.DocumentElement);
            return loaded;
        }
    }
}
