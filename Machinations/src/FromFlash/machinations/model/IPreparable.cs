namespace Machinations.FromFlash.machinations.model
{
    /// <summary>
    ///     Describes element, which can be used before run, and uses some source, which can be changed during simulation
    /// </summary>
    public interface IPreparable
    {
        /// <summary>
        /// doEvents controls whether preparation may raise change events.
        /// </summary>
        void Prepare(bool doEvents);
    }
}
