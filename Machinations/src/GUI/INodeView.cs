/*
 * View contract for a node whose model is a MachinationsNode; the covariant T lets a view typed
 * for a derived node be returned as INodeView<MachinationsNode>.
 */
using System.Windows;
using System.Windows.Media;
using Machinations.FromFlash.machinations.model;

namespace Machinations.GUI
{
    public interface INodeView<out T> : IObjectView<T> where T : MachinationsNode
    {
        Point Position { get; set; }
        int ActivationMode { get; set; }
        int PullMode { get; set; }
        void InitShape();
        Brush GetBrushForSelection();
        SimlinkView CreateSimlinkView(SimlinkModel existing = null);
    }
}
