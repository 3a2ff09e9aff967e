/*
 * Base for views drawn at a single point: a subclass-supplied element centred on the position, a
 * label below it, and lists of connections ending at and starting from it. Setting Position moves
 * the element and label, then re-clips both ends of every attached connection; Move goes through
 * that setter. AddConnection and RemoveConnection keep both sides in step by calling back the
 * connection's start or end setters. Model links are left to subclasses when attaching but are
 * always undone when removing. Selection and highlight choose the brush passed to ColorView.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Machinations.FromFlash.graph;

namespace Machinations.GUI
{
    public abstract class PointObjectView : IObjectView
    {
        /// <summary>
        /// Centre of the view; LinePosition and label placement measure from it.
        /// </summary>
        protected Point m_position;
        protected List<IConnectionView> m_inputConnections;
        protected List<IConnectionView> m_outputConnections;
        protected readonly TextBlock m_textBlock;
        protected UIElement m_uiElement;
        protected ViewSelectionMode m_selected;
        protected ViewHighlightMode m_highlighted;
        public abstract GraphElement GetModelElement();

        protected PointObjectView()
        {
            m_inputConnections = new List<IConnectionView>();
            m_outputConnections = new List<IConnectionView>();

            m_textBlock = new TextBlock { Background = ColorsUtils.ConnectionTextBrush };
        }

        public virtual Point Position
        {
            get
            {
                return m_position;
            }
            set
            {
                // Each input connection gets RecalculateEndPoint(true) and each output
                // RecalculateStartPoint(true), so far ends are re-clipped too and labels follow.
                m_position = value;
                SetMainUiElementPosition(value);
                UpdateLabelPosition();
                foreach (var inputConnection in m_inputConnections)
                {
                    inputConnection.RecalculateEndPoint(true);
                }
                foreach (var outputConnection in m_outputConnections)
                {
                    outputConnection.RecalculateStartPoint(true);
                }
            }
        }

        public event Action OnLoaded;

        public UIElement UiElement => m_uiElement;

        public virtual string Label
        {
            get
            {
                return m_textBlock.Text;
            }
            set
            {
                m_textBlock.Text = value;
                UpdateLabelPosition();
            }
        }

        public virtual Color BaseColor { get; set; }

        public virtual ViewSelectionMode Selected
        {
            get { return m_selected; }
            set
            {
                m_selected = value;
                ColorView(GetBrushForSelection());
            }
        }

        public virtual ViewHighlightMode Highlighted
        {
            get => m_highlighted; 
            set
            {
                // Only entering or leaving Highlighted touches neighbours, so NextToHighlighted
                // does not spread further.
                if (value == ViewHighlightMode.Highlighted && m_highlighted != ViewHighlightMode.Highlighted)
                {
                    HighlightSurr();
                } 
                else if (m_highlighted == ViewHighlightMode.Highlighted && value != ViewHighlightMode.Highlighted)
                {
                    UnHighlightSurr();
                }

                m_highlighted = value;
                ColorView(GetBrushForSelection());
            }
        }

        /// <summary>
        /// Size of the drawn shape; clipping and label offsets use half of it.
        /// </summary>
        public virtual int Radius => 40; 

        protected virtual void SetMainUiElementPosition(Point value)
        {
            // Radius/2 is integer division; with the default 40, the element's top-left sits 20
            // units up and left of the position.
            m_uiElement.SetValue(Canvas.LeftProperty, value.X-Radius/2);
            m_uiElement.SetValue(Canvas.TopProperty, value.Y-Radius/2);
            
        }

        public virtual List<UIElement> GetAllUiElements()
        {
            return new List<UIElement> {m_uiElement, m_textBlock};
        }

        /// <summary>
        /// Point on a circle of Radius/2 around the centre, toward beforeLast. With radius 40,
        /// centre (0,0) and beforeLast (30,40), distance is 50 and k = 20/50 = 0.4, giving (12,16).
        /// </summary>
        public Point LinePosition(Point beforeLast)
        {
            var v = new Vector(beforeLast.X - m_position.X, beforeLast.Y - m_position.Y);
            double distance = GeometryUtils.PointDistance(beforeLast, m_position);

            double k = Radius / 2 / distance;
            return new Point(m_position.X + k * v.X, m_position.Y + k * v.Y);
        }

        /// <summary>
        /// Records the connection and tells it that its start or end is this view; withModel is not
        /// used at this level.
        /// </summary>
        public virtual void AddConnection(IConnectionView connectionView, bool start, bool withModel = true)
        {
            if (start == false)
            {
                m_inputConnections.Add(connectionView);
                connectionView.AddEndView(this);
            }
            else
            {
                m_outputConnections.Add(connectionView);
                connectionView.AddStartView(this);
            }
        }

        public virtual void RemoveConnection(IConnectionView connection, bool start)
        {
            if (start == false)
            {
                m_inputConnections.Remove(connection);
                connection.RemoveEnd();
            }
            else
            {
                m_outputConnections.Remove(connection);
                connection.RemoveStart();
            }
            // The model end is unlinked whichever side was removed.
            connection.Model.DisconnectElement(start);
        }

        public virtual void Move(double deltaX, double deltaY)
        {
            Position = new Point(Position.X + deltaX, Position.Y + deltaY);
        }

        public virtual void ColorView(Brush brush)
        {
        }

        protected virtual void UpdateLabelPosition()
        {
            // Text is shifted left by 3 units per character and placed at the shape's lower edge.
            m_textBlock.SetValue(Canvas.LeftProperty, m_position.X - (m_textBlock.Text.Length * 3));
            m_textBlock.SetValue(Canvas.TopProperty, m_position.Y + (Radius/2));
        }

        public Brush GetBrushForSelection()
        {
            // Highlight states outrank selection; an unselected view uses the subclass's normal
            // brush, black by default.
            Brush brush;
            if (m_highlighted == ViewHighlightMode.Highlighted)
            {
                brush = Brushes.DarkKhaki;
            } else if (m_highlighted == ViewHighlightMode.NextToHighlighted)
            {
                brush = Brushes.CadetBlue;
            }
            else
                switch (m_selected)
                {
                    case ViewSelectionMode.None:
                        brush = GetBrushForNormalSelection();
                        break;
                    case ViewSelectionMode.Selected:
                        brush = Brushes.Chartreuse;
                        break;
                    case ViewSelectionMode.ClickedAndWaiting:
                        brush = Brushes.Aqua;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            return brush;
        }

        protected virtual Brush GetBrushForNormalSelection()
        {
            return new SolidColorBrush(Colors.Black);
        }

        public virtual void Dispose()
        {
            // Clears each connection's reference to this view; the lists themselves are kept.
            m_inputConnections.ForEach(ic => ic.RemoveEnd());
            m_outputConnections.ForEach(oc => oc.RemoveStart());
        }
        private void HighlightSurr()
        {

            m_inputConnections.ForEach(ic => ic.Highlighted = ViewHighlightMode.NextToHighlighted);
            m_outputConnections.ForEach(oc => oc.Highlighted = ViewHighlightMode.NextToHighlighted);
        }
        
        private void UnHighlightSurr()
        {

            m_inputConnections.ForEach(ic => ic.Highlighted = ViewHighlightMode.None);
            m_outputConnections.ForEach(oc => oc.Highlighted = ViewHighlightMode.None);
        }
    }
}
