namespace Machinations.FromFlash.graph
{
    /// <summary>
    /// Enumeration of G.node classes in graph library
    /// </summary>
    public enum NodeClass
    {
        /// <summary>
        /// Names are written to the "symbol" attribute by ToString, so renaming a member changes
        /// the saved format.
        /// </summary>
        None,
        Pool,
        Gate,
        Source,
        Drain,
        Converter,
        Trader,
        EndCondition,
        Register,
        Delay,
        ArtificialPlayer,
        TextLabel,
        GroupBox,
        GraphNode,
        InOut,
        InnerInOut,
        OuterInOut
    }
}
