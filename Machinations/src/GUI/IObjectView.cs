using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Machinations.FromFlash.graph;

namespace Machinations.GUI
{
    /// <summary>
    /// Interface for GUI representation
    /// </summary>
    public interface IObjectView<out T> : IObjectView
    {
        /// <summary>
        /// The typed model; GetModelElement returns the same object as a GraphElement.
        /// </summary>
        T Model { get; }
    }

    public interface IObjectView
    {
        /// <summary>
        ///     Label text
        /// </summary>
        string Label { get; set; }

        /// <summary>
        ///     Base color of object
        /// </summary>
        Color BaseColor { get; set; }

        /// <summary>
        ///     Select mode
        /// </summary>
        ViewSelectionMode Selected { get; set; }

        /// <summary>
        ///     Highlight mode
        /// </summary>
        ViewHighlightMode Highlighted { get; set; }

        /// <summary>
        ///     Some UIElement for raycast
        /// </summary>
        UIElement UiElement { get; }

        /// <summary>
        /// Center position of object
        /// </summary>
        Point Position { get; }

        /// <summary>
        /// Raised when the view has loaded; connection views wait for it before computing their end
        /// points.
        /// </summary>
        event Action OnLoaded;

        /// <summary>
        ///     Get all uiElements to make raycast with them
        /// </summary>
        List<UIElement> GetAllUiElements();

        /// <summary>
        /// Position of line, which is pointing to this element, pointing at penultimate point of bezier curve
        /// </summary>
        /// <param name="beforeLast">Element, which is before last point on bezier curve</param>
        /// <returns>The position</returns>
        Point LinePosition(Point beforeLast);

        /// <summary>
        /// Get Model element
        /// </summary>
        /// <returns></returns>
        GraphElement GetModelElement();
        /// <summary>
        ///     Add connection, which start and end at this node
        /// </summary>
        /// <param name="connectionView">Connection</param>
        /// <param name="start">Is this element start?</param>
        /// <param name="withModel">Should be private</param>
        void AddConnection(IConnectionView connectionView, bool start, bool withModel = true);

        /// <summary>
        ///     Removes connection
        /// </summary>
        /// <param name="connection">Connection to remove</param>
        /// <param name="start">Is this element start?</param>
        void RemoveConnection(IConnectionView connection, bool start);

        /// <summary>
        /// Shifts the object by the deltas
        /// </summary>
        /// <param name="deltaX">change of X</param>
        /// <param name="deltaY">change of Y</param>
        void Move(double deltaX, double deltaY);
        /// <summary>
        /// Releases the view. It is separate from the model's Dispose, which unlinks the graph
        /// element.
        /// </summary>
        void Dispose();
    }
}
