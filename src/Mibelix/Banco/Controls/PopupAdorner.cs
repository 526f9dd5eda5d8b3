/*
 * Draws one element in the adorner layer above the adorned control, offset from the control's
 * top-left corner, without changing the control's own layout. The child joins the adorner's visual
 * tree in the constructor, but nothing appears until Show adds the adorner to the layer.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// Zeigt ein Element (etwa eine aufklappende Border) in der Adorner-Ebene über dem
    /// geschmückten Control, um Offset verschoben, ohne das Layout darunter zu verändern.
    /// </summary>
    public class PopupAdorner : Adorner
    {
        private readonly UIElement mChild;
        private readonly Vector mOffset;

        public PopupAdorner(UIElement adornedElement, UIElement child, Vector offset) : base(adornedElement)
        {
            mChild = child;
            mOffset = offset;
            // Together with VisualChildrenCount and GetVisualChild, this makes the child part of
            // the visual tree, so it is measured, rendered and hit-tested.
            AddVisualChild(child);
        }

        public void Show()
        {
            // The layer is null when no adorner layer exists above the element, for example before
            // the element sits in a window; Show then does nothing.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(AdornedElement);
            if (layer != null) layer.Add(this);
        }

        protected override int VisualChildrenCount { get { return 1; } }
        protected override Visual GetVisualChild(int index) { return mChild; }

        protected override Size MeasureOverride(Size constraint)
        {
            // Unbounded space lets the child take its natural size instead of being limited to the
            // control's size.
            mChild.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return mChild.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // An offset of (0, 25) puts the child's top-left corner 25 units below the control's
            // top-left corner.
            mChild.Arrange(new Rect(new Point(mOffset.X, mOffset.Y), mChild.DesiredSize));
            return finalSize;
        }
    }
}
