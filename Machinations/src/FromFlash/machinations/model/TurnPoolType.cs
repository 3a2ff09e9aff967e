namespace Machinations.FromFlash.machinations.model
{
    /// <summary>
    /// Representation of Turnpool type
    /// </summary>
    public enum TurnPoolType
    {
        /// <summary>
        /// Values for the kind of a turn pool.
        /// </summary>
        None,
        Normal,
        Inverse
    }
}
