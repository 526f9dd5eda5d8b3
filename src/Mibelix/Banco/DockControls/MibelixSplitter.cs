/*
 * Adds an edge limit to a GridSplitter drag. The press position is stored on MouseDown, and each
 * preview mouse move with the left button held compares the pointer with the previous sample to
 * find the drag direction. When the pointer comes within MinimumDistanceFromEdge of the parent's
 * bottom or right edge, the move is marked handled, so later handlers that skip handled events do
 * not see it. The top and left edges have no limit.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mibelix.Banco.DockControls
{
    public class MibelixSplitter : GridSplitter
    {

        public enum SplitterDirectionEnum
        {
            Horizontal,
            Vertical
        }

        /// <summary>
        /// Horizontal checks the vertical position; any other value checks the horizontal one.
        /// </summary>
        public SplitterDirectionEnum SplitterDirection;

        /// <summary>
        /// Distance in pixels kept from the far edge; 0 by default.
        /// </summary>
        public int MinimumDistanceFromEdge;

        /// <summary>
        /// Pointer position in parent coordinates, set on press and updated on every move while
        /// dragging.
        /// </summary>
        private Point _originPoint;

        public MibelixSplitter()
        {
            this.MouseDown += new MouseButtonEventHandler(MibelixSplitter_MouseDown);
            this.PreviewMouseMove += new MouseEventHandler(MibelixSplitter_PreviewMouseMove);
        }

        private void MibelixSplitter_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement parent = Parent as FrameworkElement;
            _originPoint = e.GetPosition(parent);
        }

        private void MibelixSplitter_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                FrameworkElement parent = Parent as FrameworkElement;
                Point currentPoint = e.GetPosition(parent);

                if (this.SplitterDirection == SplitterDirectionEnum.Horizontal)
                {
                    // Moving down is checked against DesiredSize.Height; moving up is checked
                    // against ActualHeight, with 2 more pixels of margin.
                    if (currentPoint.Y >= this._originPoint.Y)
                    {
                        if (currentPoint.Y >= parent.DesiredSize.Height - this.MinimumDistanceFromEdge)
                            e.Handled = true;
                    }
                    else
                    {
                        if (currentPoint.Y > parent.ActualHeight - (this.MinimumDistanceFromEdge + 2))
                            e.Handled = true;
                    }
                }
                else
                {
                    if (currentPoint.X >= this._originPoint.X)
                    {
                        if (currentPoint.X >= parent.ActualWidth - this.MinimumDistanceFromEdge)
                            e.Handled = true;
                    }
                    else
                    {
                        if (currentPoint.X > parent.ActualWidth - (this.MinimumDistanceFromEdge + 2))
                            e.Handled = true;
                    }
                }
                // Storing the current point makes the next move's direction relative to this
                // sample, not to the original press.
                this._originPoint = currentPoint;
            }
        }

    } 
}
