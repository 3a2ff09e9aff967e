using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Machinations.FromFlash.graph;

namespace Machinations.UserComponents
{
    /// <summary>
    /// This is an instance of component schema.
    /// </summary>
    public interface IUserComponentInstance
    {
        /// <summary>
        /// Graph of this component. If it is zipped, it has none positions set.
        /// </summary>
        UserComponentGraph InternalGraph { get; }

        /// <summary>
        /// If this component was Unzipped, there are saved its positions.
        /// </summary>
        List<GraphElement> UnzippedElements { get; }

        /// <summary>
        /// Event on inhibition change
        /// </summary>
        Action InhibitedChanged { get; set; }

        /// <summary>
        /// Name of instance
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Position in parent graph
        /// </summary>
        Point Position { get; set; }

        /// <summary>
        /// Radius for dispaying
        /// </summary>
        int Radius { get; set; }

        /// <summary>
        /// Number of current card
        /// </summary>
        int CurrentCard { get; set; }

        /// <summary>
        /// Is this instance inhibited
        /// </summary>
        bool Inhibited { get; set; }

        /// <summary>
        /// Displaying color
        /// </summary>
        Color Color { get; set; }

        /// <summary>
        /// Event fired on changes of this instance
        /// </summary>
        Action ComponentChanged { get; set; }

        /// <summary>
        /// Elements, which are being shown in graph
        /// </summary>
        IEnumerable<GraphElement> PresentedElements { get; }

        /// <summary>
        /// Outer inout elements
        /// </summary>
        IEnumerable<OuterInOut> OuterInOuts { get; }

        /// <summary>
        /// Number in the list of cards of component
        /// </summary>
        int InstanceNumber { get; }

        /// <summary>
        /// Representation of usercomponent in .fla elements
        /// </summary>
        UserComponentType Type { get; }

        /// <summary>
        /// Trigger on Select
        /// </summary>
        event Action OnSelect;

        /// <summary>
        /// Trigger on Unselect
        /// </summary>
        event Action OnUnselect;

        /// <summary>
        /// Unzip this instance
        /// </summary>
        void UnZip();

        /// <summary>
        /// Adds loaded outer inout after loading. Should not be used in different ways.
        /// </summary>
        /// <param name="inOut">Outer inout</param>
        void AddLoadedOuterInOut(OuterInOut inOut);

        /// <summary>
        /// Zip
        /// </summary>
        void Zip();

        /// <summary>
        /// Get template
        /// </summary>
        /// <returns></returns>
        IUserComponentSchema GetUcScheme();

        /// <summary>
        /// Dispose
        /// </summary>
        void Dispose();

        /// <summary>
        /// If model has identical schema
        /// </summary>
        /// <param name="model">Other instance</param>
        /// <returns></returns>
        bool IsSimilar(IUserComponentInstance model);

        /// <summary>
        /// Update outer inouts
        /// </summary>
        void UpdateOuters();

        /// <summary>
        /// It it zipped
        /// </summary>
        /// <returns></returns>
        bool IsZipped();

        /// <summary>
        /// Append instance to graph
        /// </summary>
        /// <param name="graph">Destination graph</param>
        void AppendToGraph(Graph graph);
    }
}
