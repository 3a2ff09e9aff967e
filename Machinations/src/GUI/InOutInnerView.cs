/*
 * Shows an in/out point inside a user component's graph and keeps the view's position and the
 * InnerInOut model's position in step.
 */
using System.Windows.Controls;
using Machinations.UserComponents;

namespace Machinations.GUI
{
    public class InOutInnerView : InOutView, IObjectView<InnerInOut>
    {
        public InOutInnerView(InnerInOut inOut) : base(inOut)
        {
            // The constructor sets the base position directly, so building the view does not write
            // the model's position back into the model.
            base.Position = m_inOut.Position;
        }

        public override System.Windows.Point Position
        {
            get { return base.Position; }
            set
            {
                Model.Position = value;
                base.Position = value;
            }
        }

        public override int Radius
        {
            get { return 42; }
        }

        public InnerInOut Model
        {
            get { return (InnerInOut) m_inOut; }
        }
    }
}
