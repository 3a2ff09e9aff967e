/*
 * Activation modes of a node; ILog.Log takes one as the cause of a node change.
 */
namespace Machinations.FromFlash.machinations.model

{
    public enum ActivationMode
    {
        Passive,
        Interactive,
        Automatic,
        OnStart
    }
}
