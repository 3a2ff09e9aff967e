using System;

namespace Machinations.FromFlash.graph
{
    /// <summary>
    /// Reason carries one of the constants below.
    /// </summary>
    public class GraphEvent : EventArgs
    {
        /// <summary>
        /// When element is added
        /// </summary>
        public const string ElementAdd = "element_add";

        /// <summary>
        /// When element content changed
        /// </summary>
        public const string ElementChange = "element_change";

        /// <summary>
        /// When elements deleted
        /// </summary>
        public const string ElementDispose = "element_dispose";

        /// <summary>
        /// When graph content changed
        /// </summary>
        public const string GraphChange = "graph_change";

        /// <summary>
        /// When graph runned
        /// </summary>
        public const string GraphRun = "run";

        /// <summary>
        /// When graph quickrunned
        /// </summary>
        public const string GraphQuickrun = "quickrun";

        /// <summary>
        /// When graph multiple runned
        /// </summary>
        public const string GraphMultiplerun = "multiplerun";

        /// <summary>
        /// When graph has warnings
        /// </summary>
        public const string GraphWarning = "warning";

        /// <summary>
        /// When graph has errors
        /// </summary>
        public const string GraphError = "error";

        /// <summary>
        /// Nature of change
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// Message
        /// </summary>
        public string Message { get; set; }
    }
}
