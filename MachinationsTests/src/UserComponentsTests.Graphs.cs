using System.Linq;
using Machinations;
using Machinations.FromFlash.machinations.model;
using Machinations.UserComponents;

namespace MachinationsTests
{
    public partial class UserComponentsTests
    {
        /// <summary>
        /// A source feeding the only outer port of a one-input component (port to inner pool).
        /// </summary>
        private MachinationsGraph CreateGraph1(UserComponentType type)
        {
            var graph = new MachinationsGraph();
            var component = Create1InputComponent(type);
            component.GetInstance().AppendToGraph(graph);
            var source = new Source();
            graph.AddElement(source);
            graph.CreateResourceConnection(source, component.GetInstance().OuterInOuts.Single(), ColorsUtils.InitColor);
            return graph;
        }

        /// <summary>
        /// A source feeding the input port of an input-output component (port, inner pool, port),
        /// whose output port feeds an outer pool.
        /// </summary>
        private MachinationsGraph CreateGraph2(UserComponentType type)
        {
            var graph = new MachinationsGraph();
            var component = CreateInputOutputComponent(type);
            component.GetInstance().AppendToGraph(graph);
            var source = new Source();
            graph.AddElement(source);
            var pool = new Pool();
            graph.AddElement(pool);
            graph.CreateResourceConnection(source, component.GetInstance().OuterInOuts.Single(inOut => inOut.Input), ColorsUtils.InitColor);
            graph.CreateResourceConnection(component.GetInstance().OuterInOuts.Single(inOut => !inOut.Input), pool, ColorsUtils.InitColor);
            return graph;
        }
    }
}
