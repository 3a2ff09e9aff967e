namespace Machinations.WPF
{
    /// <summary>
    /// Describes in which state editor is closing
    /// </summary>
    public enum UcEditorClosedState
    {
        /// <summary>
        /// Nothing has to be changed
        /// </summary>
        None,

        /// <summary>
        /// New component must be saved
        /// </summary>
        SaveAsNew,

        /// <summary>
        /// All instances of component must be set
        /// </summary>
        OverwriteAll,

        /// <summary>
        /// Openning instance must be deleted
        /// </summary>
        Delete
    }
}
