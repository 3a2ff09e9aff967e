/*
 * Checks how a gate splits resources from a source among pools. A private decorator builds a fixed
 * graph of one source feeding a gate that feeds two pools, and exposes its parts by their position
 * in the element list. Tests set the gate mode and connection labels, start the graph and run
 * turns, then count what each pool holds. The deterministic tests run exactly as many turns as the
 * labels ask for, since the source gives one resource per turn. The dice test seeds the shared
 * random generator before building the graph.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using Machinations;
using Machinations.FromFlash.graph;
using Machinations.FromFlash.machinations.model;
using Machinations.UserComponents;
using NUnit.Framework;

namespace MachinationsTests
{
    public class TestGate
    {
        /// <summary>
        /// Wraps a MachinationsGraph and gives typed access to its parts; tests drive the wrapped
        /// graph through Graph, and only the two connection factories forward to it.
        /// </summary>
        private class GateTestingGraphDecorator : IGraph
        {
            private readonly MachinationsGraph m_graph;

            /// <summary>
            /// Builds the element list as 0 source, 1 first pool, 2 gate, 3 source-to-gate
            /// connection, 4 gate-to-first-pool connection, 5 second pool and 6 gate-to-second-pool
            /// connection; the accessors below read these fixed indexes, so adding or reordering a
            /// step here shifts every one of them.
            /// </summary>
            public GateTestingGraphDecorator()
            {
                m_graph = new MachinationsGraph();
                m_graph.AddElement(new Source());
                m_graph.AddElement(new Pool());
                Gate gate = new Gate();
                m_graph.AddElement(gate);
                m_graph.CreateResourceConnection(m_graph.Elements[0], gate, ColorsUtils.InitColor);
                m_graph.CreateResourceConnection(gate, m_graph.Elements[1], ColorsUtils.InitColor);
                m_graph.AddElement(new Pool());
                // Elements[5] is the pool just added, because the two connections above took
                // indexes 3 and 4.
                m_graph.CreateResourceConnection(gate, m_graph.Elements[5], ColorsUtils.InitColor);
            }

            /// <summary>
            /// From gate to Pool1
            /// </summary>
            public ResourceConnection Connection1
            {
                get { return ((ResourceConnection)m_graph.Elements[4]); }
            }

            /// <summary>
            /// From gate to Pool2
            /// </summary>
            public ResourceConnection Connection2
            {
                get { return ((ResourceConnection)m_graph.Elements[6]); }
            }

            public Pool Pool1
            {
                get { return ((Pool)m_graph.Elements[1]); }
            }

            public Pool Pool2
            {
                get { return ((Pool)m_graph.Elements[5]); }
            }


            public Gate Gate
            {
                get { return ((Gate) m_graph.Elements[2]); }
            }

            public MachinationsGraph Graph
            {
                get { return m_graph; }
            }

            /// <summary>
            /// These are the decorator's own auto-properties, separate from the wrapped graph's
            /// Elements; the tests read elements through Graph instead.
            /// </summary>
            public List<GraphElement> Elements { get; set; }
            public List<IUserComponentSchema> UserComponents { get; set; }

            /// <summary>
            /// Ignores its argument; Test3DeterministicOutputs adds its third pool through
            /// Graph.AddElement instead.
            /// </summary>
            public void AddElement(GraphElement element)
            {
            }

            public void RemoveElement(GraphElement element)
            {
                throw new System.NotImplementedException();
            }

            public XmlDocument GenerateXml()
            {
                throw new System.NotImplementedException();
            }

            public void FillXmlElement(XmlElement filled)
            {
                throw new System.NotImplementedException();
            }

            public void Clear()
            {
                throw new System.NotImplementedException();
            }

            public void OnChanged(string reason, string message = null)
            {
                throw new System.NotImplementedException();
            }

            /// <summary>
            /// Forwards start, end and color to the wrapped graph, so the new connection is
            /// appended to its element list; the label argument is not passed on.
            /// </summary>
            public ResourceConnection CreateResourceConnection(GraphElement startElement, GraphElement endElement, Color color,
                string label = null)
            {
                return m_graph.CreateResourceConnection(startElement, endElement, color);
            }

            public StateConnection CreateStateConnection(GraphElement startElement, GraphElement endElement, Color color, string label = null)
            {
                return m_graph.CreateStateConnection(startElement, endElement, color);
            }

            public Point GetCenter()
            {
                throw new System.NotImplementedException();
            }
        }

        [Test]
        public void Test1Output()
        {
            MachinationsGraph graph = new MachinationsGraph();
            graph.AddElement(new Source());
            Pool pool = new Pool();
            graph.AddElement(pool);
            Gate gate = new Gate();
            graph.AddElement(gate);
            graph.CreateResourceConnection(
                graph.Elements[0],
                gate, 
                ColorsUtils.InitColor);
            graph.CreateResourceConnection(
                gate,
                pool,
                ColorsUtils.InitColor);
            // With Running on, one turn moves one resource from the source through the gate into
            // the only pool.
            graph.Running = true;
            graph.OneTurnWithoutUserActions();
            Assert.That(pool.Resources.Count == 1);
            // The test expects stopping the graph to reset pool contents, so the count returns to
            // zero.
            graph.Running = false;
            Assert.That(pool.Resources.Count == 0);
        }

        [Test]
        [TestCase(2, 2)]
        [TestCase(1, 3)]
        [TestCase(3, 1)]
        [TestCase(1, 5)]
        [TestCase(5, 1)]
        [TestCase(0, 1)]
        [TestCase(1, 0)]
        public void Test2DetermenisticOutputs(int pool1Count, int pool2Count)
        {
            GateTestingGraphDecorator decorator = new GateTestingGraphDecorator();
            decorator.Gate.GateType = GateMode.Deterministic;
            // In deterministic mode each output label is read as a count; for case (1, 3) the test
            // runs 4 turns and expects 1 resource in the first pool and 3 in the second, and for
            // (0, 1) one turn sends everything to the second pool.
            decorator.Connection1.Label.Text = pool1Count.ToString();
            decorator.Connection2.Label.Text = pool2Count.ToString();
            decorator.Graph.Running = true;
            // One resource enters per turn, so the sum of both labels is exactly the number of
            // turns needed for every output to get its share.
            decorator.Graph.MoreTurns(pool1Count + pool2Count);
            Assert.That(decorator.Pool1.Resources.Count == pool1Count && decorator.Pool2.Resources.Count == pool2Count);
        }

        [Test]
        [TestCase(2, 2, 2)]
        [TestCase(1, 3, 0)]
        [TestCase(1, 10, 1)]
        public void Test3DeterministicOutputs(int pool1Count, int pool2Count, int pool3Count)
        {
            GateTestingGraphDecorator decorator = new GateTestingGraphDecorator();
            // The third pool and its connection come after the decorator's seven elements, so they
            // are reached through local variables rather than by index.
            Pool third = new Pool();
            decorator.Graph.AddElement(third);
            // Goes through the decorator's forwarding method, which appends the connection to the
            // wrapped graph.
            ResourceConnection toThird = decorator.CreateResourceConnection(decorator.Gate, third, ColorsUtils.InitColor);
            decorator.Connection1.Label.Text = pool1Count.ToString();
            decorator.Connection2.Label.Text = pool2Count.ToString();
            toThird.Label.Text = pool3Count.ToString();
            // GateType stays at its default here; case (1, 3, 0) runs 4 turns and expects 1, 3 and
            // 0 resources.
            decorator.Graph.Running = true;
            decorator.Graph.MoreTurns(pool1Count + pool2Count + pool3Count);
            Assert.That(decorator.Pool1.Resources.Count == pool1Count && decorator.Pool2.Resources.Count == pool2Count
                    && third.Resources.Count == pool3Count);
        }

        [Test]
        [TestCase(50, 50)]
        [TestCase(10, 20)]
        [TestCase(20, 80)]
        public void Test2RandomOutputs(int prob1, int prob2)
        {
            // A fixed seed gives the same draws on every run, so a correct split cannot land on
            // the exact counts by chance.
            RandomUtils.Random = new System.Random(2);
            GateTestingGraphDecorator decorator = new GateTestingGraphDecorator();
            decorator.Gate.GateType = GateMode.Dice;
            // In dice mode a label such as "20%" is read as the chance that a resource takes that
            // output.
            decorator.Connection1.Label.Text = prob1 + "%";
            decorator.Connection2.Label.Text = prob2 + "%";
            decorator.Graph.Running = true;
            // 1000 turns at one resource each, so a label of p percent expects about p * 10
            // resources.
            for (int i = 0; i < 1000; i++)
            {
                decorator.Graph.OneTurnWithoutUserActions();
            }
            // Each count must lie strictly within 50 of its expected value; for prob1 = 20 that
            // means 151 to 249.
            int epsilon = 50;
            Assert.That(decorator.Pool1.Resources.Count
                        > prob1 * 10 - epsilon
                        && decorator.Pool1.Resources.Count
                        < prob1 * 10 + epsilon);
            Assert.That(decorator.Pool2.Resources.Count
                        > prob2 * 10 - epsilon
                        && decorator.Pool2.Resources.Count
                        < prob2 * 10 + epsilon);
            // Fails only if both pools hit their expected counts exactly.
            Assert.That(decorator.Pool1.Resources.Count != prob1 * 10 || decorator.Pool2.Resources.Count != prob2 * 10);
        }
    }
}
