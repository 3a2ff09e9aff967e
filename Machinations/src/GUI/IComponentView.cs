/*
 * View contract for a user component instance in the editor, with its position, its outer in-out
 * views, an event for their changes, and cleanup before deletion.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Machinations.UserComponents;

namespace Machinations.GUI
{
    public interface IComponentView : IObjectView<IUserComponentInstance>
    {
        Point Position { get; set; }

        List<InOutOuterView> InOutOuterViews { get; }

        event Action InOutChanged;

        void BeforeDelete(IComponentView replaceView = null);
    }
}
