using System;
using Machinations.FromFlash.machinations.model;
using Machinations.GUI;
using Machinations.UserComponents;

namespace Machinations.FromFlash.graph
{
    /// <summary>
    /// Class which stores name and class type of G.Node, which is in graph.fla
    /// </summary>
    public class GraphSymbol
    {
        /// <summary>
        /// Name of symbol eg. Linkage.Symbol.Gate
        /// </summary>
        public string Name;

        /// <summary>
        /// Class of G.Node
        /// </summary>
        public NodeClass NodeClass;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="nodeClass">Class of G.Node element</param>
        /// <param name="name">Class name in file</param>
        public GraphSymbol(NodeClass nodeClass, string name)
        {
            NodeClass = nodeClass;
            Name = name;
        }

        /// <summary>
        /// Returns element to the template
        /// </summary>
        /// <returns></returns>
        public static GraphNode GetNodeFromClass(NodeClass nodeClass)
        {
            // Only these node classes can be built from a file; TextLabel, GroupBox, GraphNode,
            // InOut and None throw UnsupportedElementException.
            switch (nodeClass)
            {
                case NodeClass.Pool:
                    return new Pool();
                case NodeClass.Gate:
                    return new Gate();
                case NodeClass.Source:
                    return new Source();
                case NodeClass.Drain:
                    return new Drain();
                case NodeClass.Converter:
                    return new Converter();
                case NodeClass.Trader:
                    return new Trader();
                case NodeClass.EndCondition:
                    return new EndCondition();
                case NodeClass.Register:
                    return new Register();
                case NodeClass.Delay:
                    return new Delay();
                case (NodeClass.ArtificialPlayer):
                    return new ArtificialPlayer();
                case (NodeClass.InnerInOut):
                    return new InnerInOut();
                case (NodeClass.OuterInOut):
                    return new OuterInOut();
                default: throw new UnsupportedElementException(nodeClass.ToString());
            }
        }

        /// <summary>
        /// Gets GUI node for actual element
        /// </summary>
        /// <param name="node">Converted node</param>
        /// <returns>GUI element</returns>
        public static INodeView<MachinationsNode> GetViewFromClass(Converter node)
        {
            return new ConverterView(node);
        }

        /// <summary>
        /// Gets GUI node for actual element
        /// </summary>
        /// <param name="node">Converted node</param>
        /// <returns>GUI element</returns>
        public static INodeView<MachinationsNode> GetViewFromClass(Trader node)
        {
            return new TraderView(node);
        }

        /// <summary>
        /// Gets GUI node for actual element
        /// </summary>
        /// <param name="node">Converted node</param>
        /// <returns>GUI element</returns>
        public static INodeView<MachinationsNode> GetViewFromClass(Pool node)
        {
            return new PoolView(node);
        }

        /// <summary>
        /// Gets GUI node for actual element
        /// </summary>
        /// <param name="node">Converted node</param>
        /// <returns>GUI element</returns>
        public static INodeView<MachinationsNode> GetViewFromClass(Gate node)
        {
            return new GateView(node);
        }

        /// <summary>
        /// Gets GUI node for actual element
        /// </summary>
        /// <param name="node">Converted node</param>
        /// <returns>GUI element</returns>
        public static INodeView<MachinationsNode> GetViewFromClass(Source node)
        {
            return new SourceView(node);
        }

        /// <summary>
        /// Gets GUI node for actual element
        /// </summary>
        /// <param name="node">Converted node</param>
        /// <returns>GUI element</returns>
        public static INodeView<MachinationsNode> GetViewFromClass(Drain node)
        {
            return new DrainView(node);
        }

        /// <summary>
        /// Gets GUI node for actual element
        /// </summary>
        /// <param name="node">Converted node</param>
        /// <returns>GUI element</returns>
        public static INodeView<MachinationsNode> GetViewFromClass(Delay node)
        {
            return new DelayView(node);
        }

        /// <summary>
        /// Gets GUI node for actual element
        /// </summary>
        /// <param name="node">Converted node</param>
        /// <returns>GUI element</returns>
        public static INodeView<MachinationsNode> GetViewFromClass(Register node)
        {
            return new RegisterView(node);
        }

        /// <summary>
        /// Gets GUI node for actual element
        /// </summary>
        /// <param name="node">Converted node</param>
        /// <returns>GUI element</returns>
        public static INodeView<MachinationsNode> GetViewFromClass(EndCondition node)
        {
            return new EndConditionView(node);
        }

        /// <summary>
        /// Gets GUI node for actual element
        /// </summary>
        /// <param name="node">Converted node</param>
        /// <returns>GUI element</returns>
        public static INodeView<MachinationsNode> GetViewFromClass(ArtificialPlayer node)
        {
            return new ArtifitialPlayerView(node);
        }

        /// <summary>
        /// Gets GUI node for actual element
        /// </summary>
        /// <param name="node">Converted node</param>
        /// <returns>GUI element</returns>
        public static INodeView<MachinationsNode> GetViewFromClass(MachinationsNode node)
        {
            // Reached when the argument's static type matches no more specific overload.
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Exception for unsupported components
    /// </summary>
    public class UnsupportedElementException : Exception
    {
        private string m_nodeClass;
        private string m_reason;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="nodeClass">Node's class</param>
        /// <param name="reason">Reason of error</param>
        public UnsupportedElementException(string nodeClass, string reason = null)
        {
            m_nodeClass = nodeClass;
            m_reason = reason;
        }

        /// <summary>
        /// Node's class
        /// </summary>
        public string NodeClass {get {return m_nodeClass;}}

        /// <summary>
        /// Reason
        /// </summary>
        public string Reason { get { return m_reason; } }
    }
}
