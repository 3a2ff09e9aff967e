/*
 * Time modes; None is zero and so the default value.
 */
namespace Machinations.FromFlash.machinations.model

{
    public enum TimeMode
    {
        None,
        TurnBased,
        Asynchronous,
        Synchronous
    }
}
