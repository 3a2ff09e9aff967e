namespace Machinations.Status
{
    /// <summary>
    ///     Represents state of graph, one label of log
    /// </summary>
    public interface IElementStatus
    {
        /// <summary>
        ///     Step of element
        /// </summary>
        int Step { get; }

        /// <summary>
        ///     Restores state of element
        /// </summary>
        void Restore();

        /// <summary>
        ///     Really was something changed, is this different from previous element?
        /// </summary>
        /// <returns>New status was created</returns>
        bool NeedNewStatus();
    }
}
