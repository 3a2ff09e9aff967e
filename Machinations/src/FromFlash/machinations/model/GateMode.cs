/*
 * Gate modes; None is zero, the default for any unset field.
 */
namespace Machinations.FromFlash.machinations.model
{
    public enum GateMode
    {
        None,
        Deterministic,
        Dice,
        Skill,
        Strategy,
        Multiplayer
    }
}
