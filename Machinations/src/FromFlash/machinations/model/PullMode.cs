/*
 * Four pull and push modes; PullAny is zero and so the default.
 */
namespace Machinations.FromFlash.machinations.model

{
    public enum PullMode
    {
        PullAny,
        PullAll,
        PushAny,
        PushAll
    }
}
