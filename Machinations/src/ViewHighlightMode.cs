namespace Machinations
{
    /// <summary>
    ///     Is this gui element highlighted or is related to some highlighted element
    /// </summary>
    public enum ViewHighlightMode
    {
        /// <summary>
        ///     This is current state
        /// </summary>
        None,

        /// <summary>
        ///     If some element is hightlighted, then this object is clicked in editor
        /// </summary>
        Highlighted,

        /// <summary>
        ///     If some element is hightlighted, then this object should be linked with it
        /// </summary>
        NextToHighlighted
    }
}
