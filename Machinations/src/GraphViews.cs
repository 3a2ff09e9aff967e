/*
 * Holds a dictionary from each UI element to its IObjectView; it starts empty and the Views
 * property can replace it.
 */
using System.Collections.Generic;
using System.Windows;
using Machinations.GUI;

namespace Machinations {
    public class GraphViews {
        Dictionary<UIElement, IObjectView> m_views;

        public Dictionary<UIElement, IObjectView> Views {
            get { return m_views; }
            set { m_views = value; }
        }

        public GraphViews() {
            m_views = new Dictionary<UIElement, GUI.IObjectView>();
        }
    }
}
