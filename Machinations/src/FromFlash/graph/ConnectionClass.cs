namespace Machinations.FromFlash.graph
{
    /// <summary>
    /// Enumerate class of link between nodes that exists in graph file
    /// </summary>
    public enum ConnectionClass
    {
        /// <summary>
        /// Element type names in saved files.
        /// </summary>
        None,
        ResourceConnection,
        StateConnection,
        GraphConnection
    }
}
