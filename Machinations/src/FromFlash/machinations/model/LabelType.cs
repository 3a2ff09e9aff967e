/*
 * Label kinds for connection labels; GraphElement.GetMMExp switches on a StateConnection label's
 * Type to build its expression.
 */
namespace Machinations.FromFlash.machinations.model
{
    /// <summary>
    /// Classifies label
    /// </summary>
    public enum LabelType
    {
        None,
        CalculatedValue,
        FixedValue,
        /// <summary>
        /// GetMMExp handles only this kind: it appends the label text, then "*", then the start
        /// node's MM name.
        /// </summary>
        ChangeValue,
        ChangeInterval,
        ChangeProbability,
        ChangeMultiplier,
        ChangeCapacity,
        Probability,
        ProbabilityDynamic,
        EqualTo,
        NotEqualTo,
        Less,
        Greater,
        LessOrEqual,
        GreaterOrEqual,
        Range,
        Dice,
        Skill,
        Multiplayer,
        Strategy,
        Trigger,
        ReverseTrigger,
        Else,
        All,
        DynamicDice
    }
}
