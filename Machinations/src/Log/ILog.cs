using System.Collections.ObjectModel;
using Machinations.FromFlash.graph;
using Machinations.FromFlash.machinations.model;

namespace Machinations.Log
{
    /// <summary>
    ///     Log interface for program
    ///     It is creating statuses, which contains all actions done in one step + possibility of changing status
    ///     Status is surface on which are actions runned
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// Actions
        /// </summary>
        ObservableCollection<ActionLog> Actions { get; }

        /// <summary>
        /// Step in log
        /// </summary>
        int Step { get; set; }

        /// <summary>
        ///     Saves reason changed of node
        /// </summary>
        /// <param name="node">Which node was changed</param>
        /// <param name="cause">How reason was classified</param>
        void Log(GraphNode node, ActivationMode cause);

        /// <summary>
        ///     Deletes from step
        /// </summary>
        /// <param name="step">Step to delete from. If value wasn't in dictionary, nothing will happen</param>
        void DeleteFrom(int step);

        /// <summary>
        /// Resetss
        /// </summary>
        void Reset();
    }
}
