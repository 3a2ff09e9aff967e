/*
 * Connection view for ResourceConnection models that adds nothing to ConnectionView, passing the
 * model and optional starting point straight to its constructor.
 */
using System.Windows;
using Machinations.FromFlash.graph;
using Machinations.FromFlash.machinations.model;
using MColor = System.Windows.Media.Color;

namespace Machinations.GUI
{
	public class ResourceConnectionView : ConnectionView
	{
        public ResourceConnectionView(ResourceConnection model, Point? startingPoint) : base(model, startingPoint)
        {
            
        }
	}
}
