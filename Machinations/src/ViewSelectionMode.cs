namespace Machinations
{
    /// <summary>
    ///     Select mode of views - colors them
    /// </summary>
    public enum ViewSelectionMode
    {
        /// <summary>
        ///     This is current state
        /// </summary>
        None,

        /// <summary>
        ///     This element is selected
        /// </summary>
        Selected,

        /// <summary>
        ///     When clicked, this will be selected at this state
        /// </summary>
        ClickedAndWaiting
    }
}
