using System.Collections.Generic;
using Machinations.FromFlash.graph;
using Machinations.FromFlash.machinations.model;

namespace Machinations.UserComponents
{
    /// <summary>
    ///     Interface for components, which are generic
    /// </summary>
    public interface IInOut
    {
        /// <summary>
        ///     Name of text, which is displayed in UC Editor
        /// </summary>
        string Name { get; }

        /// <summary>
        /// List of all outer connections of this InnerInOut
        /// </summary>
        List<MachinationsConnection> OuterConnections { get; }

        /// <summary>
        /// List of all IOuterConnections, which are connected to this InOut
        /// </summary>
        List<MachinationsConnection> InnerConnections { get; }

        /// <summary>
        ///     Allows to itereate over connections. Usage is mainly for Steppings.cs
        /// </summary>
        IEnumerable<MachinationsConnection> MergedConnections { get; }

        /// <summary>
        ///     Is this in or out type
        /// </summary>
        bool Input { get; }

        /// <summary>
        ///     Delete all connections fom connection list
        /// </summary>
        void Dispose();

        /// <summary>
        ///     After unzip create probabilistic gate
        /// </summary>
        /// <param name="isZipped"></param>
        /// <param name="graph"></param>
        void ProcessConnections(bool isZipped, Graph graph);
    }
}
