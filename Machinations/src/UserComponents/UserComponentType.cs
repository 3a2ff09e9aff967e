/*
 * Kinds of user component; None is zero and so the default.
 */
namespace Machinations.UserComponents
{
    public enum UserComponentType
    {
        None,
        UserComponent,
        Card
    }
}
