/*
 * Adds three draggable square thumbs at the top-right, bottom-left and bottom-right corners of a
 * WPF element and resizes the element while they are dragged. The constructor creates the thumbs
 * through BuildAdornerCorner, which also puts them in the visual collection that
 * VisualChildrenCount and GetVisualChild expose to WPF. ArrangeOverride then centres each thumb on
 * its corner. Each drag handler first calls EnforceSize, so auto sizes become numbers and the
 * element is capped by its parent's actual size, before it changes Width, Height or both.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace NetExam.Controls
{
    public class ResizingAdorner : Adorner
    {
        private readonly Thumb topRight;
        private readonly Thumb bottomLeft;
        private readonly Thumb bottomRight;
        private readonly VisualCollection visualChildren;
        /// <summary>
        /// Used both as the side length of each thumb and as the smallest drag distance
        /// HandleBottomRight reacts to.
        /// </summary>
        private const double MinStep = 10;

        public ResizingAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            visualChildren = new VisualCollection(this);
            BuildAdornerCorner(ref topRight, Cursors.SizeNESW);
            BuildAdornerCorner(ref bottomLeft, Cursors.SizeNESW);
            BuildAdornerCorner(ref bottomRight, Cursors.SizeNWSE);

            bottomLeft.DragDelta += HandleBottomLeft;
            bottomRight.DragDelta += HandleBottomRight;
            topRight.DragDelta += HandleTopRight;
        }

        private void HandleBottomRight(object sender, DragDeltaEventArgs args)
        {
            if (!(AdornedElement is FrameworkElement adornedElement)) return;
            if (!(sender is Thumb hitThumb)) return;

            EnforceSize(adornedElement);

            // Changes under 10 on both axes are ignored, so a drag of 4 by 6 leaves the size
            // untouched.
            if (Math.Max(Math.Abs(args.HorizontalChange), Math.Abs(args.VerticalChange)) < MinStep) return;
            var tempWidth = adornedElement.Width;
            var tempHeight = adornedElement.Height;
            // Both sides grow by the drag but never shrink below the thumb's own desired size.
            adornedElement.Width = Math.Max(adornedElement.Width + args.HorizontalChange, hitThumb.DesiredSize.Width);
            adornedElement.Height = Math.Max(args.VerticalChange + adornedElement.Height, hitThumb.DesiredSize.Height);

            // The axis that moved more sets the scale, which keeps the aspect ratio. For example,
            // at 200x100 a change of +40,+10 gives width 240, so the scale is 1.2 and the height
            // becomes 120 rather than 110.
            if (Math.Abs(args.HorizontalChange) > Math.Abs(args.VerticalChange))
            {
                var delta = adornedElement.Width / tempWidth;
                adornedElement.Height = tempHeight * delta;
            }
            else
            {
                var delta = adornedElement.Height / tempHeight;
                adornedElement.Width = tempWidth * delta;
            }
        }

        private void HandleBottomLeft(object sender, DragDeltaEventArgs args)
        {
            if (!(AdornedElement is FrameworkElement adornedElement)) return;
            if (!(sender is Thumb hitThumb)) return;

            EnforceSize(adornedElement);

            // Only the height follows this corner; the horizontal part of the drag is dropped.
            adornedElement.Height = Math.Max(args.VerticalChange + adornedElement.Height, hitThumb.DesiredSize.Height);
        }

        private void HandleTopRight(object sender, DragDeltaEventArgs args)
        {
            if (!(AdornedElement is FrameworkElement adornedElement)) return;
            if (!(sender is Thumb hitThumb)) return;

            EnforceSize(adornedElement);

            // Only the width follows this corner; the vertical part of the drag is dropped.
            adornedElement.Width = Math.Max(adornedElement.Width + args.HorizontalChange, hitThumb.DesiredSize.Width);
        }

        private void HandleTopLeft(object sender, DragDeltaEventArgs args)
        {
            if (!(AdornedElement is FrameworkElement adornedElement)) return;
            if (!(sender is Thumb hitThumb)) return;

            EnforceSize(adornedElement);

            // The changes are subtracted, so dragging left or up (a negative change) makes the
            // element larger.
            adornedElement.Width = Math.Max(adornedElement.Width - args.HorizontalChange, hitThumb.DesiredSize.Width);
            adornedElement.Height = Math.Max(adornedElement.Height - args.VerticalChange, hitThumb.DesiredSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double desiredWidth = AdornedElement.DesiredSize.Width;
            double desiredHeight = AdornedElement.DesiredSize.Height;

            // adornerWidth & adornerHeight are used for placement as well.
            double adornerWidth = DesiredSize.Width;
            double adornerHeight = DesiredSize.Height;

            // Offsetting by half the adorner's size centres each thumb on its corner of the
            // element's desired bounds.
            topRight.Arrange(new Rect(desiredWidth - adornerWidth / 2, 0 - adornerHeight / 2,
                    adornerWidth, adornerHeight));
            bottomLeft.Arrange(new Rect(0 - adornerWidth / 2, desiredHeight - adornerHeight / 2,
                    adornerWidth, adornerHeight));
            bottomRight.Arrange(new Rect(desiredWidth - adornerWidth / 2, desiredHeight - adornerHeight / 2,
                    adornerWidth, adornerHeight));

            // Return the final size.
            return finalSize;
        }

        private void BuildAdornerCorner(ref Thumb cornerThumb, Cursor customizedCursor)
        {
            // The thumb is built only once; a second call leaves the existing thumb as it is.
            if (cornerThumb != null) return;

            cornerThumb = new Thumb { Cursor = customizedCursor };

            cornerThumb.Height = cornerThumb.Width = MinStep;

            cornerThumb.Opacity = 0.4;
            cornerThumb.Background = new SolidColorBrush(Colors.MediumBlue);

            // Without this the thumb would be neither drawn nor hit-tested, because WPF finds it
            // only through visualChildren.
            visualChildren.Add(cornerThumb);
        }

        private void EnforceSize(FrameworkElement adornedElement)
        {
            // An auto-sized Width is NaN, which would make the later additions NaN too.
            // Double.Equals treats NaN as equal to itself, so this test works.
            if (adornedElement.Width.Equals(Double.NaN))
                adornedElement.Width = adornedElement.DesiredSize.Width;
            if (adornedElement.Height.Equals(Double.NaN))
                adornedElement.Height = adornedElement.DesiredSize.Height;

            // The limits are copied from the parent on every drag step, so they follow the
            // parent's current size.
            if (adornedElement.Parent is FrameworkElement parent)
            {
                adornedElement.MaxHeight = parent.ActualHeight;
                adornedElement.MaxWidth = parent.ActualWidth;
            }
        }

        /// <summary>
        /// Together with GetVisualChild, this exposes the thumbs to WPF layout and rendering.
        /// </summary>
        protected override int VisualChildrenCount => visualChildren.Count;

        protected override Visual GetVisualChild(int index)
        {
            return visualChildren[index];
        }
    }
}
