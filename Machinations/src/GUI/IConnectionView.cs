/*
 * View contract for a drawn MachinationsConnection: it attaches start and end object views, edits
 * the points along the line (moving, setting, removing, detaching), and recalculates start or end
 * points after loading or when the line changes.
 */
using System.Windows;
using Machinations.FromFlash.machinations.model;

namespace Machinations.GUI
{
    public interface IConnectionView : IObjectView<MachinationsConnection>
    {
        void MovePoint(Point p);
        void SetPoint(Point p);
        void AddStartView(IObjectView view);
        void AddEndView(IObjectView view);
        void RecalculateAfterLoaded();
        void ClickOn(Point selectedPoint);
        void DetachMovingPoint();
        void RecalculateStartPoint(bool recalculateEnd = false);
        void RecalculateEndPoint(bool recalculateStart = false);
        void RemovePoint(bool dragFinished);
        bool MovingPointIsLast();
        bool MovingPointIsFirst();
        void RemoveEnd();
        void RemoveStart();
        void Loaded();
    }
}
