/*
 * Draws a model connection as a WPF polyline built from the model's point list. It adds a
 * three-point arrowhead at the last vertex and two text blocks, value and description, placed at
 * the model's middle point. Model events wired in the constructor restyle, recolour or relabel the
 * view. The first and last vertices are clipped to the object views recorded through AddStartView
 * and AddEndView, while connections ending on this one are kept in m_inputConnections and pinned
 * beside its label. Editing runs through m_movingPointIndex: ClickOn picks or inserts a vertex,
 * and MovePoint, SetPoint, RemovePoint and DetachMovingPoint then act on that index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Machinations.FromFlash.graph;
using Machinations.FromFlash.machinations.model;

namespace Machinations.GUI
{
    public abstract class ConnectionView : IConnectionView
    {
        protected readonly MachinationsConnection m_model;
        /// <summary>
        /// Its stroke follows GetColor, so it changes with selection and highlight state.
        /// </summary>
        protected Polyline m_polyline;
        /// <summary>
        /// Three points: a barb, the tip at index 1, and a second barb, rebuilt by RecalculateArrow
        /// from the last segment.
        /// </summary>
        protected Polyline m_arrowHead;
        private IObjectView m_startView;
        private IObjectView m_endView;
        /// <summary>
        /// Index into Model.Points of the vertex being dragged; ClickOn, SetPoint and RemovePoint
        /// move it, and every drag method reads it.
        /// </summary>
        protected int m_movingPointIndex;

        public virtual MachinationsConnection Model { get { return m_model; } }

        private readonly TextBlock m_textBlock;
        private readonly TextBlock m_descriptionTextBlock;
       
        private ViewSelectionMode m_selected;
        private ViewHighlightMode m_highlighted;
        /// <summary>
        /// Model middle point as of the last RecalculateLabel; GetLinePosition aims incoming
        /// connections at it.
        /// </summary>
        private Point m_labelPosition;
        /// <summary>
        /// Connections whose end is attached to this connection rather than to an object view;
        /// AddConnection lets only ends, never starts, join a connection.
        /// </summary>
        protected List<IConnectionView> m_inputConnections;

        /// <summary>
        /// For a freshly drawn connection the starting point is doubled: index 0 stays put and
        /// index 1 becomes the moving vertex that follows the pointer. Without a starting point the
        /// model's existing points are drawn as they are.
        /// </summary>
        protected ConnectionView(MachinationsConnection model, Point? startingPoint):this(model)
        {
            m_polyline = new Polyline {Points = model.Points};

            if (startingPoint != null)
            {
                model.Points.Add(startingPoint.Value);
                model.Points.Add(new Point(startingPoint.Value.X,startingPoint.Value.Y));
                RefreshPolyline();
                m_movingPointIndex = m_polyline.Points.Count - 1;
                // Both points are equal, so the arrowhead starts collapsed on the starting point
                // until the first MovePoint.
                m_arrowHead = CreateArrowhead(startingPoint.Value);
            }
            else
            {
                RefreshPolyline();
                // With loaded points the arrowhead is created at the origin and gets its real
                // shape from a later RecalculateArrow, such as the one in RecalculateAfterLoaded.
                m_arrowHead = CreateArrowhead(new Point());
            }
        }

        /// <summary>
        /// Runs first for both constructors, so m_polyline and m_arrowHead are still null here;
        /// only handlers that fire later touch them.
        /// </summary>
        protected ConnectionView(MachinationsConnection model)
        {
            m_model = model;

            model.StartConnected += ModelOnStartConnected;
            model.EndConnected += ModelOnEndConnected;
            m_textBlock = new TextBlock();
            m_textBlock.Background = ColorsUtils.ConnectionTextBrush;
            m_descriptionTextBlock = new TextBlock(){ Text = Model.Description, FontSize = 8, Background = ColorsUtils.ConnectionTextBrush };

            // Must exist before SetTextBlockValue below, because RecalculateLabel walks this list.
            m_inputConnections = new List<IConnectionView>();

            model.VisualChanged += RefreshPolyline;
            // Resetting selection recolours through GetColor, which paints an inhibited connection
            // light gray.
            model.InhibitedChanged += () => { Selected = ViewSelectionMode.None; };
            model.DescriptionChanged += () => m_descriptionTextBlock.Text = m_model.Description;
            m_model.OnSelect += () => { Selected = ViewSelectionMode.Selected; };
            m_model.OnUnselect += () => { Selected = ViewSelectionMode.None; };
            // Sets the initial value text, and places the labels if the model already has two
            // points.
            SetTextBlockValue();
            m_model.Changed += (sender, e) => SetTextBlockValue();
        }

        public event Action OnLoaded;

        /// <summary>
        /// Changing the text can switch the label into or out of the dynamic dice type; only that
        /// switch refreshes the model's description.
        /// </summary>
        public string Label
        {
            get { return m_model.Label.Text; } 
            set {
                var wasDice = m_model.Label.Type == LabelType.DynamicDice;
                m_model.Label.Text = value;
                if (wasDice != (m_model.Label.Type == LabelType.DynamicDice))
                    m_model.UpdateDescription();
                SetTextBlockValue(); }
        }

        private void SetTextBlockValue()
        {
            // A label of exactly "1" is shown as empty text; label placement waits until the line
            // has two points.
            m_textBlock.Text = m_model.Label.Text.Equals("1") ? "" : m_model.Label.Text;
            if (Model.Points.Count >= 2)
                RecalculateLabel();
        }
        public Color BaseColor
        {
            get { return m_model.Color; }
            set { m_model.Color = value; }
        }

        public ViewSelectionMode Selected
        {
            get { return m_selected; }
            set
            {
                // Every assignment recolours, even when the mode is unchanged.
                m_selected = value;
                ColorSelf(GetColor());
            }
        }

        public UIElement UiElement => m_polyline;

        public ViewHighlightMode Highlighted
        {
            get => m_highlighted; 
            set
            {
                // Only entering the highlighted state marks the neighbours and enlarges the fonts,
                // from 12 to 18 and from 8 to 12; repeating the same value only recolours.
                if (value == ViewHighlightMode.Highlighted && m_highlighted != ViewHighlightMode.Highlighted)
                {
                    HighlightSurr();
                    m_textBlock.FontSize = 18;
                    m_descriptionTextBlock.FontSize = 12;
                }
     
                // Leaving it unmarks the neighbours and restores the sizes. Setting
                // NextToHighlighted triggers neither branch, which keeps highlighting one step
                // deep.
                if (m_highlighted == ViewHighlightMode.Highlighted && value != ViewHighlightMode.Highlighted)
                {
                    UnHighlightSurr();
                    m_textBlock.FontSize = 12;
                    m_descriptionTextBlock.FontSize = 8;
                }

                m_highlighted = value;
                ColorSelf(GetColor());
            }
        }

        public Point Position
        {
            // Recomputes the label before returning, so the result is the model's current middle
            // point rather than a stale one.
            get
            {
                RecalculateLabel();
                return m_labelPosition;
            }
        }

        public List<UIElement> GetAllUiElements()
        {
            return new List<UIElement>{m_polyline, m_arrowHead, m_textBlock, m_descriptionTextBlock};
        }

        /// <summary>
        /// Recalculating first keeps the answer in step with the current middle point; with fewer
        /// than two points the last stored label position is used.
        /// </summary>
        public Point LinePosition(Point beforeLast)
        {
            if(Model.Points.Count >= 2)
            {
                RecalculateLabel();
            }
            return GetLinePosition(beforeLast);
        }


        public GraphElement GetModelElement()
        {
            return Model;
        }

        /// <summary>
        /// A connection may only end on another connection; asking to attach its start throws. The
        /// other connection is told its end is this one, and withModel false leaves the model links
        /// untouched.
        /// </summary>
        public void AddConnection(IConnectionView connectionView, bool start, bool withModel = true)
        {
            if (start == false)
            {
                m_inputConnections.Add(connectionView);
                connectionView.AddEndView(this);
                if (withModel)
                    connectionView.Model.ConnectToElement(Model, start);
            }
            else
                throw new ArgumentException("connecting new connection to connection");
        }

        /// <summary>
        /// Mirror of AddConnection: only ends can be removed, and the model end is always unlinked.
        /// </summary>
        public void RemoveConnection(IConnectionView connection, bool start)
        {
            if (start == false)
            {
                m_inputConnections.Remove(connection);
                connection.RemoveEnd();
                connection.Model.DisconnectElement(start);
            }
            else throw new ArgumentException();
        }

        /// <summary>
        /// Shifts every vertex, attached ends included; the arrowhead and label are not
        /// recalculated here.
        /// </summary>
        public void Move(double deltaX, double deltaY)
        {
            for (int idx = 0; idx < Model.Points.Count; idx++)
            {
                Model.Points[idx] = new Point(Model.Points[idx].X + deltaX, Model.Points[idx].Y + deltaY);
            }
        }

        /// <summary>
        /// Disposes the model, then clears the end of each connection ending here and unregisters
        /// from both end views; for PointObjectView ends, that call also clears this view's
        /// reference to them.
        /// </summary>
        public void Dispose()
        {
            m_model.Dispose();
            m_inputConnections.ForEach(ic => ic.RemoveEnd());
            m_startView?.RemoveConnection(this, true); 
            m_endView?.RemoveConnection(this, false); 
        }

        public void AddEndView(IObjectView view)
        {
            m_endView = view;
        }

        public void RecalculateAfterLoaded()
        {
            // Waits until each end is either attached to a view or has no model element (id -1),
            // so a half-attached connection is not laid out.
            if (m_startView != null || Model.StartId == -1)
                if (m_endView != null || Model.EndId == -1)
                {
                    // The start is first moved to the start view's centre, so the end of a
                    // two-point line is clipped along the line toward that centre.
                    // RecalculateEndPoint then clips the start from the corrected second point.
                    if (m_startView != null)
                        Model.Points[0] = m_startView.Position;
                    if(m_endView != null)
                        RecalculateEndPoint(Model.StartId != -1);
                    else
                    {
                        // With no end view the end stays where it is; only the start is clipped
                        // and the arrowhead rebuilt.
                        if(m_startView != null)
                            RecalculateStartPoint(false);
                        RecalculateArrow();
                    }
                }
        }

        /// <summary>
        /// A click within 5 units of a vertex picks that vertex for dragging. Picking the first or
        /// last vertex leaves that end joined. Any other click inserts a new vertex after the segment
        /// whose direction is closest in angle to the click, so a click on an existing segment
        /// splits it.
        /// </summary>
        public void ClickOn(Point selectedPoint)
        {
            var points = Model.Points.ToList();
            // Absolute angles never exceed 180, so the first segment with any smaller angle wins;
            // if none does, the new vertex goes after index 0.
            int closestLineStartId = 0;double min_angle = 180;
            for (int i = 0; i < points.Count; i++)
            {
                if (GeometryUtils.PointDistance(selectedPoint,points[i]) < 5)
                {
                    m_movingPointIndex = i;
                    return;
                }

                // The last vertex has no following segment to measure.
                if (i == points.Count-1)
                {
                    break;
                }

                Vector segment = (points[i + 1] - points[i]);
                Vector toSelected = (selectedPoint - points[i]);
                // Angle between the segment and the vector from its start to the click. For a
                // segment from (0,0) to (10,0) and a click at (5,1) it is about 11.3 degrees,
                // while a click behind the start gives nearly 180.
                double angle = Math.Abs(Vector.AngleBetween(segment, toSelected));
                if (angle < min_angle)
                {
                    closestLineStartId = i;
                    min_angle = angle;
                }
            }

            // The new vertex becomes the moving one, so the next MovePoint drags it.
            Model.Points.Insert(closestLineStartId+1, selectedPoint);
            m_movingPointIndex = closestLineStartId+1;
        }

        /// <summary>
        /// Detaches the end whose vertex is being dragged, when it is the first or last one.
        /// </summary>
        public void DetachMovingPoint()
        {
            if(m_movingPointIndex == 0 && m_startView !=null)
            {
                m_startView.RemoveConnection(this, true);
            } else if (m_movingPointIndex == Model.Points.Count-1 && m_endView != null)
            {
                m_endView.RemoveConnection(this, false);
            }
        }

        /// <summary>
        /// Used while drawing: the arrowhead and label are refreshed from the current points. If
        /// the last vertex is moving, it is then fixed at p and a duplicate is appended as the new
        /// moving vertex, adding one bend per call. Dragging any other vertex changes nothing here.
        /// </summary>
        public void SetPoint(Point p)
        {
            RecalculateArrow();
            RecalculateLabel();
            if (m_movingPointIndex == Model.Points.Count - 1)
            {
                Model.Points[m_movingPointIndex] = p;
                Model.Points.Add(p);
                m_movingPointIndex++;
            }
        }

        public void AddStartView(IObjectView view)
        {
            m_startView = view;
        }

        public void RemovePoint(bool dragFinished)
        {
            // Removes the vertex next to the moving one when an end is moving, otherwise the
            // moving vertex itself. For [A,B,C] moving index 2, B goes, leaving [A,C] with index 2
            // out of range.
            if (m_movingPointIndex == 0)
                Model.Points.RemoveAt(1);
            else if (m_movingPointIndex == Model.Points.Count - 1)
                Model.Points.RemoveAt(m_movingPointIndex-1);
            else Model.Points.RemoveAt(m_movingPointIndex);

            // An index past the end means the last vertex was moving. At two points, index 1 is
            // kept and the end view is detached; with more points the index steps back, so
            // [A,B,C,D] at 3 becomes [A,B,D] at 2.
            if (m_movingPointIndex >= Model.Points.Count)
            {
                if (Model.Points.Count == 2)
                {
                    m_movingPointIndex = 1;
                    if (m_endView != null)
                        m_endView.RemoveConnection(this, false);
                }
                else m_movingPointIndex--;
            }
            else
            {
                // After a middle removal the index names the following vertex; if that leaves a
                // two-point line while the drag is still running, the end is detached.
                if (Model.Points.Count == 2 && m_movingPointIndex == 1 && dragFinished == false)
                {
                    m_endView?.RemoveConnection(this,false); 
                }
            }
        }

        public bool MovingPointIsLast()
        {
            return m_movingPointIndex == Model.Points.Count - 1;
        }

        public bool MovingPointIsFirst()
        {
            return m_movingPointIndex == 0;
        }

        public void RemoveEnd()
        {
            m_endView = null;
        }

        public void RemoveStart()
        {
            m_startView = null;
        }

        /// <summary>
        /// Subscribers run once: the event is cleared after firing, so later calls do nothing until
        /// something subscribes again.
        /// </summary>
        public void Loaded()
        {
            OnLoaded?.Invoke();
            OnLoaded = null;
        }


        public void MovePoint(Point p)
        {
            // Moving the second vertex re-clips the first to the start view along the new segment;
            // moving the second-to-last vertex re-clips the last to the end view.
            Model.Points[m_movingPointIndex] = p;
            if (m_movingPointIndex == 1 && m_startView != null)
            {
                Model.Points[0] = m_startView.LinePosition(p);
            }

            if (m_movingPointIndex == Model.Points.Count - 2 && m_endView != null)
            {
                Model.Points[Model.Points.Count-1] = m_endView.LinePosition(p);
            }

            // The arrowhead follows the last segment, whether or not the end is attached.
            if (m_movingPointIndex >= Model.Points.Count - 2)
            {
                RecalculateArrow();
            }
            RecalculateLabel();
        }

        /// <summary>
        /// With recalculateEnd the end is re-clipped as well and RecalculateEndPoint refreshes the
        /// label, so the label is recalculated once either way.
        /// </summary>
        public void RecalculateStartPoint(bool recalculateEnd =false)
        {
            if (m_startView != null)
                Model.Points[0] = m_startView.LinePosition(Model.Points[1]);
            if (recalculateEnd && Model.Points.Count >= 2)
            {
                RecalculateEndPoint();
            }
            if(!recalculateEnd)
                RecalculateLabel();

        }

        public void RecalculateEndPoint(bool recalculateStart = false)
        {
            if (m_endView != null)
            {
                // The end is clipped along the line coming from the previous vertex.
                var newEndPoint = m_endView.LinePosition(Model.Points[Model.Points.Count - 2]);
                Model.Points[Model.Points.Count - 1] = newEndPoint;
                // On a result of exactly (0,0), the end is recalculated again once the end view
                // raises OnLoaded.
                if (newEndPoint.Equals(new Point(0,0)))
                {
                    m_endView.OnLoaded += EndViewOnLoaded;
                }
            }
            

            RecalculateArrow();
            if (recalculateStart && Model.Points.Count >= 2 && m_startView != null)
            {
                RecalculateStartPoint();
            }

            // The label is refreshed here unless RecalculateStartPoint above has already done it.
            if (!recalculateStart || m_startView == null)
                RecalculateLabel();
        }

        private void EndViewOnLoaded()
        {
            RecalculateEndPoint();
        }

        /// <summary>
        /// All three points start on startingPoint, and index 1 later serves as the tip. A
        /// non-positive model thickness falls back to 2, as in RefreshPolyline.
        /// </summary>
        protected Polyline CreateArrowhead(Point startingPoint)
        {
            Polyline arrowhead = new Polyline();
                arrowhead.Points = new PointCollection
                {
                    new Point(startingPoint.X, startingPoint.Y),
                    new Point(startingPoint.X, startingPoint.Y),
                    new Point(startingPoint.X, startingPoint.Y),
                };
            arrowhead.StrokeThickness = m_model.Thickness > 0 ? m_model.Thickness : 2;
            arrowhead.Stroke = new SolidColorBrush(m_model.Color);

            return arrowhead;
        }

        /// <summary>
        /// The line takes its colour from GetColor, while the arrowhead takes the model colour
        /// directly.
        /// </summary>
        protected void RefreshPolyline()
        {
            m_polyline.StrokeThickness = m_model.Thickness > 0 ? m_model.Thickness : 2;
            m_polyline.Stroke = new SolidColorBrush(GetColor());
            // The arrowhead is restyled as CreateArrowhead styles it; it does not exist yet when
            // the constructor first calls this.
            if (m_arrowHead == null) return;
            m_arrowHead.StrokeThickness = m_polyline.StrokeThickness;
            m_arrowHead.Stroke = new SolidColorBrush(m_model.Color);
        }

        /// <summary>
        /// Point 10 units from a spot 5 units below the label position, toward beforeLast. With the
        /// label at (100,100) and beforeLast at (100,200), the vector is (0,95), normalised to
        /// (0,1), giving (100,115).
        /// </summary>
        private Point GetLinePosition(Point beforeLast)
        {
            var v = new Vector(beforeLast.X - m_labelPosition.X, beforeLast.Y - (m_labelPosition.Y + 5));
            v.Normalize();
            return new Point(m_labelPosition.X + v.X * 10, m_labelPosition.Y +5+ v.Y * 10);
        }

        /// <summary>
        /// Places the value text roughly centred on the middle point (3 units left per character, 7
        /// up) and the description just right of it. For text "10" at (100,50), the value goes to
        /// left 94, top 43, and the description to left 109, top 42.
        /// </summary>
        private void RecalculateLabel()
        {
            var newPosition = Model.GetMiddlePoint();

            m_textBlock.SetValue(Canvas.LeftProperty, newPosition.X - (m_textBlock.Text.Length*3));
            m_textBlock.SetValue(Canvas.TopProperty, newPosition.Y - 7);
            
            m_descriptionTextBlock.SetValue(Canvas.LeftProperty, newPosition.X + (m_textBlock.Text.Length*3.5)+2);
            m_descriptionTextBlock.SetValue(Canvas.TopProperty, newPosition.Y - 8);
            m_labelPosition = newPosition;

            // Pins the end of each connection ending on this one beside the new label and redraws
            // its arrowhead and label, which cascades to connections ending on that one. The self
            // check stops a connection attached to itself from recursing.
            m_inputConnections.ForEach(connection =>
            {
                if (connection == this)
                    return;
                connection.Model.Points[connection.Model.Points.Count - 1] = GetLinePosition(connection.Model.Points[connection.Model.Points.Count - 2]);
                (connection as ConnectionView)?.RecalculateArrow();
                (connection as ConnectionView)?.RecalculateLabel();
            });
        }

        /// <summary>
        /// The tip sits at the last vertex. The last segment's direction is scaled to 10 units,
        /// rotated by -45 and +45 degrees and subtracted from the tip to give the barbs. For (0,0)
        /// to (100,0), (10,0) becomes (7.07,-7.07) and (7.07,7.07), so the barbs sit at
        /// (92.93,7.07) and (92.93,-7.07).
        /// </summary>
        private void RecalculateArrow()
        {
            var beforeLast = Model.Points[Model.Points.Count - 2];
            var last = Model.Points[Model.Points.Count - 1];
            m_arrowHead.Points[1] = last;
            Vector direction = new Vector(last.X - beforeLast.X, last.Y - beforeLast.Y);
            double lengthOfLine = GeometryUtils.Length(direction);

            double arrowLength = 10;

            Vector arrowVector = new Vector(direction.X / lengthOfLine * arrowLength, direction.Y / lengthOfLine * arrowLength);

            Matrix matrix = Matrix.Identity;
            matrix.Rotate(-45);
            Vector arrowVectorRotated = matrix.Transform(arrowVector);
            m_arrowHead.Points[0] = new Point(last.X - arrowVectorRotated.X, last.Y - arrowVectorRotated.Y);
            Matrix matrix2 = Matrix.Identity;
            matrix2.Rotate(45);
            Vector arrowVectorRotated2 = matrix2.Transform(arrowVector);
            m_arrowHead.Points[2] = new Point(last.X - arrowVectorRotated2.X, last.Y - arrowVectorRotated2.Y);

        }

        /// <summary>
        /// Raised by the model when its end gets an object. Registering with that view calls back
        /// AddEndView; the geometry is then laid out once both ends are ready.
        /// </summary>
        private void ModelOnEndConnected(IObjectView objectView)
        {
            objectView.AddConnection(this, false);
            RecalculateAfterLoaded();
        }

        private void ModelOnStartConnected(IObjectView objectView)
        {
            objectView.AddConnection(this, true);
            RecalculateAfterLoaded();
        }

        /// <summary>
        /// Highlight states take precedence over selection. When unselected, an inhibited
        /// connection is light gray and one without a positive thickness is transparent.
        /// </summary>
        private Color GetColor()
        {
            Color col;
            if (m_highlighted == ViewHighlightMode.Highlighted)
            {
                col = Colors.DarkKhaki;
            } else if (m_highlighted == ViewHighlightMode.NextToHighlighted)
            {
                col = Colors.CadetBlue;
            } else
                switch (m_selected)
                {
                    case ViewSelectionMode.None:
                        if (Model.Inhibited)
                            col = Colors.LightGray;
                        else if (m_model.Thickness > 0)
                        {
                            col = m_model.Color;
                        }
                        else
                            col = Colors.Transparent;
                        break;
                    case ViewSelectionMode.Selected:
                        col = Colors.Chartreuse;
                        break;
                    case ViewSelectionMode.ClickedAndWaiting:
                        col = Colors.Aqua;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            return col;
        }

        private void ColorSelf(Color c)
        {
            SolidColorBrush brush = new SolidColorBrush(c);
            m_polyline.Stroke = brush;
            // A transparent line still keeps its arrowhead in the model colour.
            m_arrowHead.Stroke = c.Equals(Colors.Transparent) ? new SolidColorBrush(m_model.Color) : brush;
        }
        
        /// <summary>
        /// Marks both end views and every connection ending here as next to highlighted.
        /// </summary>
        private void HighlightSurr()
        {
           if(m_endView != null)
                m_endView.Highlighted = ViewHighlightMode.NextToHighlighted;
           if(m_startView != null)
                m_startView.Highlighted = ViewHighlightMode.NextToHighlighted;
           m_inputConnections.ForEach(i => i.Highlighted = ViewHighlightMode.NextToHighlighted);
        }
        
        private void UnHighlightSurr()
        {
            // The self checks stop a connection attached to its own end from re-entering this
            // setter while it is still highlighted.
            if(m_endView != null &&  m_endView != this)
                 m_endView.Highlighted = ViewHighlightMode.None;
            if(m_startView != null  && m_startView != this)
                m_startView.Highlighted = ViewHighlightMode.None;
            
            m_inputConnections.ForEach(i => i.Highlighted = ViewHighlightMode.None);
        }
    }
}
