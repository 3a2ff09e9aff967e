/*
 * Generic WPF view for a Machinations node model. It mirrors the model's caption, description,
 * position and color into on-screen elements, and it writes property-grid edits back to the model.
 * The constructor builds one SimlinkView per simlink the model already has and subscribes to model
 * events, so that selection, inhibition and description changes reach the view. Label, selection
 * and highlight changes are then pushed on to every simlink view. InitShape must run before
 * GetAllUiElements or ColorView, since both use the Border it stores in m_uiElement. Connections
 * that belong to a simlink are routed to that simlink's view instead of this one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Machinations.FromFlash.graph;
using Machinations.FromFlash.machinations.model;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

using MColor = System.Windows.Media.Color;

namespace Machinations.GUI
{
    abstract public class NodeView<T> : PointObjectView, INodeView<T>, ILinkableObject
        where T : MachinationsNode
    {
        protected T m_model;
        protected readonly TextBlock m_descriptionTextBlock;
        /// <summary>
        /// Simlink views made by CreateSimlinkView; the Label, Selected and Highlighted setters
        /// forward their value to each of them.
        /// </summary>
        protected List<SimlinkView> m_simlinkViews;

        protected NodeView(T model)
        {
            m_model = model;

            m_textBlock.Text = model.Caption;
            m_simlinkViews = new List<SimlinkView>();
            // CreateSimlinkView reads this.Label, which is the model caption, so each simlink view
            // starts with the node's name.
            model.Simlinks.ForEach(sm =>
            {
                CreateSimlinkView(sm);
            });
            m_descriptionTextBlock = new TextBlock
                                     {
                                         Text = m_model.Description,
                                         Background = ColorsUtils.ConnectionTextBrush
                                     };
            // Any change of the inhibited flag clears the node's selection.
            model.InhibitedChanged += () => Selected = ViewSelectionMode.None;
            model.DescriptionChanged += () => m_descriptionTextBlock.Text = m_model.Description;
            m_model.OnSelect += () => { Selected = ViewSelectionMode.Selected; };
            m_model.OnUnselect += () => { Selected = ViewSelectionMode.None; };
        }

        #region properties

        [Browsable(false)]
        public override int Radius
        {
            // Fixed size: InitShape uses it as the Border's width, height and corner radius, so a
            // node is drawn as a 40-unit circle, and Position offsets the description by half of
            // it.
            get { return 40; }
        }

        [FriendlyName("Name")]
        public override string Label
        {
            get { return m_model.Caption; }
            set
            {
                // The model caption, the base label and every simlink label are kept equal.
                m_model.Caption = value;
                base.Label = value;
                m_simlinkViews.ForEach(sv => sv.Label = value);
            }
        }

        /// <summary>
        /// The enum is exposed as an int for the property grid; the cast accepts any int, defined
        /// member or not, and RefreshProperties.All makes the grid re-read every property after a
        /// change.
        /// </summary>
        [FriendlyName("Activation mode"), RefreshProperties(RefreshProperties.All)]
        public int ActivationMode
        {
            get { return (int)m_model.ActivationMode; }
            set { m_model.ActivationMode = (ActivationMode)value; }
        }

        [FriendlyName("Pull mode"), RefreshProperties(RefreshProperties.All)]
        public int PullMode
        {
            get { return (int)m_model.PullMode; }
            set { m_model.PullMode = (PullMode)value; }
        }

        [Browsable(false)]
        public T Model
        {
            get
            {
                return m_model;
            }
        }

        [Browsable(false)]
        public override Point Position
        {
            // The model holds the position; the setter also moves the base view and places the
            // description Radius/2 right of and above the point, e.g. (100,100) puts it at
            // (120,80).
            get { return Model.Position; }
            set
            {
                base.Position = value;
                Model.Position = value;
                m_descriptionTextBlock.SetValue(Canvas.LeftProperty, value.X + this.Radius / 2);
                m_descriptionTextBlock.SetValue(Canvas.TopProperty, value.Y - this.Radius / 2);
            }
        }

        [Browsable(false)]
        public override MColor BaseColor
        {
            get { return m_model.Color; }
            set
            {
                m_model.Color = value;
                // Recolors at once through ColorView, which needs the Border built by InitShape.
                ColorView(new SolidColorBrush(value));
            }
        }
        
        public override ViewSelectionMode Selected
        {
            set
            {
                base.Selected = value;
                m_simlinkViews.ForEach(sv => sv.Selected = value);
            }
        }

        public override ViewHighlightMode Highlighted
        {
            set
            {
                base.Highlighted = value;
                m_simlinkViews.ForEach(sv => sv.Highlighted = value);
            }
        }

        [Browsable(false)]
        public IEnumerable<SimlinkView> SimlinkViews { get { return m_simlinkViews; } }

        #endregion
        #region methods

        /// <summary> Creates simple border that is common for all nodes. </summary>
        public virtual void InitShape()
        {
            Border frame = new Border()
            {
                CornerRadius = new CornerRadius(this.Radius),
                Width = this.Radius,
                Height = this.Radius,
                Background = Brushes.Transparent,
                BorderBrush = new SolidColorBrush(m_model.Color),
                BorderThickness = new Thickness(m_model.Thickness)
            };
            m_uiElement = frame;
        }

        public override void AddConnection(IConnectionView connectionView, bool start, bool withModel = true)
        {
            // If a simlink view holds this connection, the whole call, including the model hookup,
            // is handed to it, and this view records nothing.
            IObjectView targetView = GetViewOrSimlink(connectionView.Model);
            if (!ReferenceEquals(targetView, this)) 
            {
                targetView.AddConnection(connectionView, start, withModel);
                return;
            }
            
            // With withModel false only the view side is linked and the connection model is not
            // touched.
            base.AddConnection(connectionView, start);
            if(withModel)
                connectionView.Model.ConnectToElement(Model, start);
        }

        public override List<UIElement> GetAllUiElements()
        {
            // m_uiElement is null until InitShape runs, so call this only afterwards.
            return new List<UIElement>() { m_uiElement, m_descriptionTextBlock, m_textBlock };
        }

        public override void ColorView(Brush brush)
        {
            ((Border)this.m_uiElement).BorderBrush = brush;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Disposing the view disposes the node model as well.
            m_model.Dispose();
        }

        #endregion
        #region implementation

        protected override Brush GetBrushForNormalSelection()
        {
            // Inhibited nodes are grayed out whatever their own color.
            if (Model.Inhibited) return Brushes.LightGray;
            return new SolidColorBrush(Model.Color);
        }

        public override GraphElement GetModelElement()
        {
            return Model;
        }

        #endregion
        #region simlink

        public SimlinkView CreateSimlinkView(SimlinkModel existing = null)
        {
            if (existing == null)
            {
                // A new simlink is placed 20 units below the node, e.g. a node at (100,100) gives
                // (100,120).
                Point positionForSimlink = new Point(this.Position.X, this.Position.Y + 20);
                existing = new SimlinkModel(Model, positionForSimlink);
            }
            SimlinkView sv = new SimlinkView(this, existing)
                             {
                                 Position = existing.Position,
                                 Label = this.Label
                             };
            m_simlinkViews.Add(sv);
            return sv;
        }
        

        private IObjectView GetViewOrSimlink(MachinationsConnection connection)
        {
            // SingleOrDefault throws if two simlinks both hold the connection; if none does, the
            // node itself is the target.
            SimlinkView sv = m_simlinkViews.SingleOrDefault(sl => sl.Model.Connections.Contains(connection));
            if (sv != null) return sv;
            return this;
        }

		#endregion
	}
}
