/*
 * Maps node modes and flags to the short marks drawn beside a node, and gives each mark a fixed
 * order number that sets where it appears.
 */
using System.Collections.Generic;
using Machinations.FromFlash.machinations.model;

namespace Machinations.Description
{
    /// <summary>
    /// Short symbols and order numbers used to label node modes; an empty string means nothing is
    /// shown.
    /// </summary>
    public static class NodesDescription
    {
        /// <summary>
        /// Order numbers set where each mark appears; 4 is not used.
        /// </summary>
        public const int ActivationModeOrder = 1;
        public const int PullModeOrder = 2;
        public const int ForwardOnlyOrder = 3;
        public const int HasPoolTurnsOrder = 5;
        public const int IsPoolTurnOrder = 6;
        public const int CanFireTwiceOrder = 7;
        public const int DiceSymbolOrder = 8;

        #region pretty names definitions

        /// <summary>
        /// PullAny maps to an empty string, so it draws no mark; "&amp;" marks the All variants and
        /// "&gt;" marks the push variants.
        /// </summary>
        public static Dictionary<PullMode, string> PullModeDescription =
            new Dictionary<PullMode, string>
            {
                {PullMode.PullAny, ""},
                {PullMode.PullAll, "<&"},
                {PullMode.PushAny, ">"},
                {PullMode.PushAll, ">&"},
            };

        /// <summary>
        /// Passive draws nothing; reading a mode missing from this map with the indexer would throw
        /// KeyNotFoundException.
        /// </summary>
        public static Dictionary<ActivationMode, string> ActivationModeDescription =
            new Dictionary<ActivationMode, string>
            {
                {ActivationMode.Automatic, "*"},
                {ActivationMode.Interactive, "I"},
                {ActivationMode.Passive, ""},
                {ActivationMode.OnStart, "s"}
            };

        public static string ForwardOnlyDescription = "|->";

        public static string DiceSymbol = "⚄";

        /// <summary>
        /// None shows nothing, while Normal and Inverse each draw a different prefix before the
        /// same arrow.
        /// </summary>
        public static Dictionary<TurnPoolType, string> TurnPoolDescription =
            new Dictionary<TurnPoolType, string>
            {
                {TurnPoolType.None, ""},
                {TurnPoolType.Normal, "(n)->"},
                {TurnPoolType.Inverse, "(0)->"}
            };

        #endregion

        public static string FireTwice = "2x";
    }
}
