/*
 * Exercises user components, which wrap an internal graph and meet the outer graph through inner
 * and outer in/out nodes. Each test builds a graph or component with the helpers, then uses the
 * Check methods to assert one of two shapes. In the zipped shape, outer connections end at an
 * outer in/out. In the unzipped shape, reached through UnZip or by setting Running to true, the
 * inner nodes join the outer graph and connections reach them directly. Zip, or setting Running
 * back to false, restores the zipped shape. The component builders create in/outs, add inner nodes
 * and call UpdateOuters before the outer in/outs are used.
 */
using System;
using System.Linq;
using System.Windows;
using System.Xml;
using Machinations;
using Machinations.FromFlash.graph;
using Machinations.FromFlash.machinations.model;
using Machinations.UserComponents;
using NUnit.Framework;

namespace MachinationsTests
{
    public partial class UserComponentsTests
    {
        [Test]
        [TestCase(UserComponentType.UserComponent)]
        public void TestInputComponentCreation(UserComponentType type)
        {
            // A freshly built component graph must already be in the zipped shape, with no
            // explicit Zip call.
            var graph = CreateGraph1(type);
            CheckIfGraphZipped(graph);
        }


        [Test]
        [TestCase(UserComponentType.UserComponent)]
        public void TestInputComponentZipping(UserComponentType type)
        {
            var graph = CreateGraph1(type);
            // Single also asserts that the graph holds exactly one component; it throws otherwise.
            var component = graph.UserComponents.Single();

            // After UnZip the outer graph still has four elements, but the outer connection now
            // ends at the inner pool, and the pool reports the outer graph as its Graph.
            component.UnZip();
            CheckIfGraphUnzipped(graph);
            CheckIfComponentUnZipped(component);

            // Zip must restore both sides: the outer connection ends at the outer in/out again,
            // and the pool moves back to the internal graph, fed by an inner in/out.
            component.Zip();
            CheckIfGraphZipped(graph);
            CheckIfComponentZipped(component);
        }


        [Test]
        [TestCase(UserComponentType.UserComponent)]
        public void TestInputOutputComponentCreation(UserComponentType type)
        {
            var graph = CreateGraph2(type);
            CheckIfGraph2Zipped(graph);
        }

        [Test]
        [TestCase(UserComponentType.UserComponent)]
        public void TestInputOutputComponentZipping(UserComponentType type)
        {
            var graph = CreateGraph2(type);
            var component = graph.UserComponents.Single();
            component.UnZip();
            CheckIfGraph2Unzipped(graph);
            component.Zip();
            CheckIfGraph2Zipped(graph);
            // Starting the run unzips the component just as UnZip does, and stopping it zips it
            // again; the same checks prove both directions.
            graph.Running = true;
            CheckIfGraph2Unzipped(graph);
            graph.Running = false;
            CheckIfGraph2Zipped(graph);
        }

        /// <summary>
        /// Only the user component type is built; any other type throws NotSupportedException. Passing an
        /// element builds the component from that XML.
        /// </summary>
        private static IUserComponentSchema CreateUserComponentSchema(UserComponentType type, XmlElement element = null)
        {
            switch (type)
            {
                case UserComponentType.UserComponent:
                    return element == null
                        ? new UserComponent()
                        : new UserComponent(element);
                default:
                    throw new NotSupportedException();
            }
        }

        [Test]
        [TestCase(UserComponentType.UserComponent)]
        public void TestComponentConnection(UserComponentType type)
        {
            var graph = new MachinationsGraph();
            var source1 = CreateSourceComponent(type);
            var source2 = CreateSourceComponent(type);
            var io = CreateInputOutputComponent(type);
            // Both inner resource connections, in/out to pool and pool to second in/out, get the
            // label 2 before the instance joins the graph.
            io.GetInstance().InternalGraph.Elements.OfType<ResourceConnection>().ToList().ForEach(c => c.Label.Text = "2");
            io.GetInstance().AppendToGraph(graph);
            source1.GetInstance().AppendToGraph(graph);
            source2.GetInstance().AppendToGraph(graph);

            // Both sources feed the one in/out whose Input flag is set; Single throws if the
            // component offered more than one input.
            graph.CreateResourceConnection(source1.GetInstance().OuterInOuts.Single(),
                io.GetInstance().OuterInOuts.Single(inOut => inOut.Input), ColorsUtils.InitColor);
            graph.CreateResourceConnection(source2.GetInstance().OuterInOuts.Single(),
                io.GetInstance().OuterInOuts.Single(inOut => inOut.Input), ColorsUtils.InitColor);

            var pool = new Pool {ActivationMode = ActivationMode.Automatic};
            // The other in/out, with Input false, is the output; it feeds the pool through an
            // outer connection also labelled 2.
            graph.CreateResourceConnection(io.GetInstance().OuterInOuts.Single(inOut => !inOut.Input), pool,
                ColorsUtils.InitColor, "2");
            graph.AddElement(pool);

            graph.Running = true;
            // With an automatic pool, two turns are expected to leave exactly two resources
            // in the pool; a different turn count or label changes the expected count.
            graph.MoreTurns(2);
            Assert.That(pool.Resources.Count == 2);
            graph.Running = false;
        }

        [Test]
        public void TestDeckAndComponentReadBack()
        {
            var graph = new MachinationsGraph();
            var cards = new Cards { Name = "Deck" };
            cards.CreateCardTemplate(true);
            var firstCard = cards.GetNewUcInstance();
            // The first card is appended before the component and the second after it, so the
            // schemas in the graph run deck, component, deck.
            firstCard.AppendToGraph(graph);
            Create1InputComponent(UserComponentType.UserComponent).GetInstance().AppendToGraph(graph);
            cards.GetNewUcInstance().AppendToGraph(graph);
            // Deleting the first card, as the canvas does, leaves the deck's remaining card after
            // the component, while the deck still comes first among the graph's schemas.
            graph.RemoveElement((GraphElement) firstCard);
            // Removing the card from Instances as well as from the graph keeps the deck's list in
            // step with the canvas before the XML is generated.
            cards.Instances.Remove(firstCard);
            var loaded = new MachinationsGraph();
            // The graph is written to XML and read into a fresh graph; two components must come
            // back, the remaining card and the input component.
            ProgramControlUtils.LoadGraph(true, loaded, graph.GenerateXml().DocumentElement);
            Assert.That(loaded.UserComponents.Count == 2);
        }

        [Test]
        public void TestInnerGraphAndInOutsReadAgain()
        {
            // An explicit in/out number moves the automatic numbering past it; the inner graph
            // makes one document; a second read lists each in/out once.
            var component = (UserComponent) Create1InputComponent(UserComponentType.UserComponent);
            // Create1InputComponent already made one in/out; adding number 2 explicitly and then
            // one with no number must give three distinct numbers.
            component.CreateInOut(new Point(), null, 2);
            component.CreateInOut(new Point());
            Assert.That(component.InnerInOuts.Select(inOut => inOut.InOutNumber).Distinct().Count() == 3);
            var loaded = new UserComponent();
            // Loading the internal graph's XML into a new component must reproduce the same
            // element count.
            ProgramControlUtils.LoadGraph(true, loaded.InternalGraph, component.InternalGraph.GenerateXml().DocumentElement);
            Assert.That(loaded.InternalGraph.Elements.Count == component.InternalGraph.Elements.Count);
            // Writing the template and reading it back into the same component must not duplicate
            // in/outs, so the count stays at three.
            component.ReadXmlTemplate(component.GenerateXmlTemplate(new XmlDocument()));
            Assert.That(component.InnerInOuts.Count() == 3);
        }

        [Test]
        public void TestStateInputOfInnerConnectionZipped()
        {
            // The state connection on the inner connection goes back to its source once, although
            // two outer connections feed the input.
            var graph = CreateGraph1(UserComponentType.UserComponent);
            var component = graph.UserComponents.Single();
            // The register and the state connection go into the instance's internal graph and
            // target its only resource connection.
            var innerGraph = component.GetInstance().InternalGraph;
            var register = new Register();
            innerGraph.AddElement(register);
            var state = innerGraph.CreateStateConnection(register, innerGraph.Elements.OfType<ResourceConnection>().Single(), ColorsUtils.InitColor);
            var source = new Source();
            graph.AddElement(source);
            // This adds a second outer connection to the component's only outer in/out, next to
            // the one from the graph's own source.
            graph.CreateResourceConnection(source, component.GetInstance().OuterInOuts.Single(), ColorsUtils.InitColor);
            // Starting and stopping the run unzips and then zips the component, the round trip the
            // register's output list must come through.
            graph.Running = true;
            graph.Running = false;
            Assert.That(register.Outputs.Count(output => output == state) == 1);
        }

        private void CheckIfGraph2Unzipped(MachinationsGraph graph)
        {
            // Unzipped, the inner pools sit in the outer graph, and the chain runs from the source
            // to the first pool to the second pool through direct connections.
            Assert.That(graph.Elements.Count == 6);
            var source1 = graph.Elements.OfType<GraphNode>().Single(e => e.NodeClass == NodeClass.Source);
            var connection1 = source1.Outputs.Single();
            Assert.That(connection1.Start == source1);
            var pool1 = (Pool) connection1.End;
            Assert.That(pool1.Inputs.Single() == connection1);
            Assert.That(graph.Elements.Contains(pool1));
            // The first pool's Graph must point to the outer graph, not to the internal one.
            Assert.That(pool1.Graph == graph);
            var connection = pool1.Outputs.Single();
            var pool2 = (Pool) connection.End;
            Assert.That(pool2.Inputs.Single() == connection);
        }

        private static void CheckIfGraph2Zipped(MachinationsGraph graph)
        {
            // Zipped, there is one element more than unzipped, and the source and the outer pool
            // each touch an outer in/out instead of an inner pool; each outer in/out holds only
            // the one connection found here.
            Assert.That(graph.Elements.Count == 7);
            var source1 = graph.Elements.OfType<GraphNode>().Single(e => e.NodeClass == NodeClass.Source);
            var connection1 = source1.Outputs.Single();
            var outerInOut1 = (OuterInOut) connection1.End;
            Assert.That(outerInOut1.OuterConnections.Count == 1);
            Assert.That(outerInOut1.OuterConnections.Single() == connection1);
            // While zipped, the outer graph shows just one Pool node, the one fed by the output
            // in/out.
            var pool2 = graph.Elements.OfType<GraphNode>().Single(e => e.NodeClass == NodeClass.Pool);
            var connection2 = pool2.Inputs.Single();
            var outerInOut2 = (OuterInOut) connection2.Start;
            Assert.That(outerInOut2.OuterConnections.Count == 1);
            Assert.That(outerInOut2.OuterConnections.Single() == connection2);
        }

        private static void CheckIfGraphZipped(MachinationsGraph graph)
        {
            // The four elements are the source, its connection, the outer in/out and the component
            // schema itself, as the lookups below find.
            Assert.That(graph.Elements.Count == 4);

            var source = graph.Elements.OfType<GraphNode>().Single(e => e.NodeClass == NodeClass.Source);
            var connection = (ResourceConnection) graph.Elements
                .Single(e => e is ResourceConnection);
            var outerInOut = (OuterInOut) graph.Elements.OfType<GraphNode>()
                .Single(e => e.NodeClass == NodeClass.OuterInOut);
            Assert.That(outerInOut.OuterConnections.Single() == connection);
            Assert.That(source.Outputs.Single() == connection);
            Assert.That(connection.Start == source && connection.End == outerInOut);
            var component = graph.Elements.OfType<IUserComponentSchema>().Single();
            // Inside the component, the one inner in/out must hold exactly one inner connection.
            Assert.That(component.InnerInOuts.Single().InnerConnections.Count == 1);
        }

        private static void CheckIfGraphUnzipped(MachinationsGraph graph)
        {
            // The count stays at four after unzipping, but the connection now runs from the source
            // straight to the pool.
            Assert.That(graph.Elements.Count == 4);

            var source = graph.Elements.OfType<GraphNode>().Single(e => e.NodeClass == NodeClass.Source);
            var connection = (ResourceConnection) graph.Elements
                .Single(e => e is ResourceConnection);
            var pool = graph.Elements.OfType<GraphNode>().Single(e => e.NodeClass == NodeClass.Pool);
            Assert.That(pool.Inputs.Single() == connection);
            Assert.That(source.Outputs.Single() == connection);
            Assert.That(connection.Start == source && connection.End == pool);
        }

        private void CheckIfComponentZipped(IUserComponentSchema component)
        {
            // The pool is looked up in the internal graph in both states; only its Graph and the
            // start of its input change between them.
            var pool = component.GetInstance().InternalGraph.Elements.OfType<GraphNode>()
                .Single(n => n.NodeClass == NodeClass.Pool);
            Assert.That(pool.Graph == component.GetInstance().InternalGraph);
            Assert.That(pool.Inputs.Single().Start is InnerInOut);
        }

        private void CheckIfComponentUnZipped(IUserComponentSchema component)
        {
            var pool = component.GetInstance().InternalGraph.Elements.OfType<GraphNode>()
                .Single(n => n.NodeClass == NodeClass.Pool);
            // Unzipped, the pool belongs to the component's own Graph, the outer one, and is fed
            // directly by a source.
            Assert.That(pool.Graph == component.Graph);
            Assert.That(pool.Inputs.Single().Start is Source);
        }

        private IUserComponentSchema Create1InputComponent(UserComponentType type)
        {
            var component = CreateUserComponentSchema(type);
            // The in/out is created first so the connection can start at it; UpdateOuters runs
            // only after the connection is in place.
            var io = component.CreateInOut();
            var pool = new Pool();
            component.GetInstance().InternalGraph.AddElement(pool);
            component.GetInstance().InternalGraph.CreateResourceConnection(io, pool, ColorsUtils.InitColor);
            component.UpdateOuters();
            return component;
        }

        private IUserComponentSchema CreateInputOutputComponent(UserComponentType type)
        {
            var component = Create1InputComponent(type);

            // The second in/out gets UpdateOuters before the pool is connected to it, the reverse
            // of the order used for the first in/out.
            var io2 = component.CreateInOut();
            component.UpdateOuters();

            var pool = component.GetInstance().InternalGraph.Elements.OfType<Pool>().Single();
            component.GetInstance().InternalGraph.CreateResourceConnection(pool, io2, ColorsUtils.InitColor);

            return component;
        }

        private IUserComponentSchema CreateSourceComponent(UserComponentType type)
        {
            var component = CreateUserComponentSchema(type);
            // Here UpdateOuters also runs before the inner source and its connection to the in/out
            // are added.
            var io = component.CreateInOut();
            component.UpdateOuters();
            var source = new Source();
            component.GetInstance().InternalGraph.AddElement(source);
            component.GetInstance().InternalGraph.CreateResourceConnection(source, io, ColorsUtils.InitColor);
            return component;
        }
    }
}
