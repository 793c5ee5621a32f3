namespace DrWPF.Windows.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Panel for use within a <see cref="LoopingListBox"/> that displays its child elements in a horizontal or vertical row. 
    /// </summary>
    /// <remarks>
    /// <para>The internal children of a <see cref="LoopPanel"/> are capable of being bidirectionally scrolled through.
    /// The value of its <see cref="Offset"/> property affects the location and quantity of children to be displayed 
    /// within the viewport.</para>
    /// <para>For every incremental integer value of ±1 of its <see cref="Offset"/> about the <see cref="PivotalChildIndex"/>, 
    /// effectively the last child element or the first child element respectively in each orientation, a full child element 
    /// is either scrolled into or out of the viewport's view. As the value of its <see cref="Offset"/> "meanders" between two 
    /// integer values, the transition of these children's states, either appearing or disappearing into the viewport's view,
    /// morph incrementally resulting in what seems a continuous transition.</para>
    /// </remarks>
    public class LoopPanel : Panel
    {
        /// <summary>
        /// Identifies the BringChildrenIntoView dependency property. This property enables distribution of <see cref="BringIntoView"/>
        /// operations to the internal children for most consistent scrolling results.
        /// </summary>
        public static readonly DependencyProperty BringChildrenIntoViewProperty = DependencyProperty.Register(nameof(BringChildrenIntoView), typeof(bool), typeof(LoopPanel), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// Identifies the Offset dependency property. This property represents a virtual number of elements displayed counting from
        /// zero. For a positive integer offset, <see cref="PivotalChildIndex"/> will be the visual root, with an offset value of zero,
        /// while the elements following the <see cref="PivotalChildIndex"/> will be curtained beneath as the offset value rises above
        /// zero. For a negative integer offset, they will be scrolled away from their positions relative to the <see cref="PivotalChildIndex"/>
        /// as its offset value deviates below zero. As an offset value meanders between any two integer values, a continuously morphing effect
        /// is produced as elements are scrolled into and out of their positions relative to the <see cref="PivotalChildIndex"/>, presenting visually
        /// as smooth, bidirectional scrolling throughout the available children.
        /// </summary>
        //the offset accumulates in element count, not pixels. the offset can be positive or negative, 
        //indicating the direction to scroll. the element at the offset index is always at the origin, 
        //and the elements following it in the direction of the offset are arranged sequentially from 
        //the origin in that direction. the elements beyond the offset index in the opposite direction 
        //are arranged sequentially in that direction from the origin as well. the elements wrap back 
        //around when they're flipped to the other side of the origin. this implementation doesn't make 
        //sense unless all the elements are the same size, otherwise the arrangment repeats at inconsistent 
        //positions around the loop.
        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register(nameof(Offset), typeof(double), typeof(LoopPanel), new FrameworkPropertyMetadata(0.5, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// Identifies the Orientation dependency property.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = StackPanel.OrientationProperty.AddOwner(typeof(LoopPanel), new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsArrange));
        /// <summary>
        /// Identifies the RelativeOffset dependency property.
        /// </summary>
        //the relative offset is the pivotal element's relative position along the orientation axis. that is, 0.0 in vertical 
        //orientation is top, 0.5 is center, and 1.0 is bottom. 0.0 in horizontal orientation is left, 0.5 is center, and 1.0 
        //is right.
        public static readonly DependencyProperty RelativeOffsetProperty = DependencyProperty.Register(nameof(RelativeOffset), typeof(double), typeof(LoopPanel), new FrameworkPropertyMetadata(0.5, FrameworkPropertyMetadataOptions.AffectsArrange), IsRelativeOffsetValid);

        static LoopPanel()
        {            
            // a class handler runs for every LoopPanel instance, and for types derived from it,
            // before any instance handlers see RequestBringIntoView.
            EventManager.RegisterClassHandler(typeof(LoopPanel), RequestBringIntoViewEvent, new RequestBringIntoViewEventHandler(OnRequestBringIntoView));
        }

        /// <summary>
        /// OnVisualChildrenChanged reads these two flags so that it leaves Offset alone before the
        /// first measure and while a measure pass is running.
        /// </summary>
        private bool _isMeasured = false;
        private bool _inMeasure = false;

        /// <summary>
        /// Gets or sets a value indicating whether to forward <see cref="BringIntoView(Rect)" /> operations targeted at this <see cref="LoopPanel"/> to internal children.
        /// </summary>
        public bool BringChildrenIntoView
        {
            get => (bool)GetValue(BringChildrenIntoViewProperty);
            set => SetValue(BringChildrenIntoViewProperty, value);
        }

        /// <summary>
        /// Gets or sets the accumulated magnitude of displacement to present as if scrolled into view.
        /// </summary>
        public double Offset
        {
            get => (double)GetValue(OffsetProperty);
            set => SetValue(OffsetProperty, value);
        }

        /// <summary>
        /// Gets or sets the dimension upon which children are positioned in sequentially.
        /// </summary>
        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        /// <summary>
        /// Gets or sets the relative offset along the appropriate axis defined by the <see cref="Orientation"/>. (Y-axis when vertical,
        /// X-axis when horizontal.)
        /// </summary>
        public double RelativeOffset
        {
            get => (double)GetValue(RelativeOffsetProperty);
            set => SetValue(RelativeOffsetProperty, value);
        }


        private static bool IsRelativeOffsetValid(object value)
        {
            double doubleValue = (double)value;

            // only finite values from 0.0 to 1.0 inclusive pass this check; a rejected value makes
            // SetValue throw instead of storing it.
            return (!double.IsNaN(doubleValue) & !double.IsPositiveInfinity(doubleValue) & !double.IsNegativeInfinity(doubleValue) && doubleValue >= 0.0 && doubleValue <= 1.0);
        }

        /// <summary>
        /// Initializes a new instance of <see cref="LoopPanel"/>.
        /// </summary>
        public LoopPanel()
        {
            // -1 means no child is at the origin; ArrangeOverride resets it on every pass and sets
            // a real index only when there are children.
            PivotalChildIndex = -1;
        }

        //the internal element index of the element positioned at the origin
        internal int PivotalChildIndex { get; private set; }

        /// <summary>
        /// Loops the offset value to the new position by finishing the current item under the pivot first.
        /// </summary>
        /// <param name="viewportUnits">A positive or negative value.</param>
        /// <remarks>
        /// The current item under the pivot is scrolled to completion before being added to the displacement,
        /// and the displacement mutated to that new remainder to be applied to a following, subsequent item.
        /// The method repeats the process until the displacement magnitude is depleted, then sets the Offset
        /// property to the new value.
        /// </remarks>
        public void Scroll(double viewportUnits)
        {
            int itemCount = InternalChildren.Count;

            // with no children there is nothing to scroll, and Offset stays unchanged.
            if (itemCount == 0)
            {
                return;
            }

            double offset = Offset;
            int pivotalIndex = PivotalChildIndex;
            bool isHorizontal = (Orientation == Orientation.Horizontal);
            bool isForward = (viewportUnits > 0.0);
            int direction = (isForward ? 1 : -1);
            double remainder = Math.Abs(viewportUnits);

            // relies on PivotalChildIndex from the last arrange pass, so an arrange must have run
            // since children were added.
            UIElement child = InternalChildren[pivotalIndex];
            double childSize = (isHorizontal ? child.DesiredSize.Width : child.DesiredSize.Height);

            // position inside the pivotal child, from 0 to 1. For example, 2.25 gives 0.25 and
            // -1.3 gives 0.7, which matches the index ArrangeOverride picks after wrapping. At
            // zero or a negative integer this yields 1.0.
            double offsetRelativeTruncated = (((Offset > 0.0) ? (Offset - Math.Truncate(Offset)) : (1.0 - Math.Truncate(Offset) + Offset)));

            // pixels still needed to finish the pivotal child in the scroll direction. With a size
            // of 100 and a fraction of 0.25, that is 75 forward and 25 backward.
            double childUnits = (isForward ? (childSize - (offsetRelativeTruncated * childSize)) : (offsetRelativeTruncated * childSize));

            // viewportUnits is a pixel distance that gets converted into element counts. If it
            // reaches past the pivotal child, snap to that child's edge first and spend the rest
            // on the children beyond it.
            if (DoubleHelper.LessThanOrVirtuallyEqual(childUnits, remainder))
            {
                // rounding drops floating error so the offset lands on a whole element. For
                // example, 2.25 becomes 3.0 forward or 2.0 backward.
                offset = Math.Round(isForward ? (offset + 1.0 - offsetRelativeTruncated) : (offset - offsetRelativeTruncated));
                remainder -= childUnits;

                while (DoubleHelper.StrictlyGreaterThan(remainder, 0.0))
                {
                    // wraps in both directions, so stepping back from index 0 goes to the last
                    // child.
                    pivotalIndex = (isForward ? (pivotalIndex + 1) % itemCount : (pivotalIndex == 0 ? itemCount - 1 : pivotalIndex - 1));
                    child = InternalChildren[pivotalIndex];

                    childSize = (isHorizontal ? child.DesiredSize.Width : child.DesiredSize.Height);

                    // a child that is fully consumed moves the offset by exactly one element.
                    if (DoubleHelper.LessThanOrVirtuallyEqual(childSize, remainder))
                    {
                        offset += 1.0 * direction;
                        remainder -= childSize;
                    }
                    else
                    {
                        // a child that is partly consumed adds a fraction of an element. For
                        // example, 30 pixels into a 120-pixel child adds 0.25.
                        offset += (remainder * direction) / childSize;
                        remainder = 0.0;
                    }
                }
            }
            else
            {
                // the move ends inside the pivotal child, so only the fraction changes.
                offset += (remainder * direction) / childSize;
                remainder = 0.0;
            }

            // set once at the end so the AffectsArrange metadata triggers a single arrange.
            Offset = offset;
        }

        /// <summary>
        /// Measures the size in layout required for child elements and determines a size for the <see cref="LoopingListBox"/>.
        /// </summary>
        /// <param name="availableSize">The available size that parent elements can give to the child elements. 
        /// This is the size constrainted in the same axis of <see cref="Orientation"/>, but unconstrained in the opposite axis of <see cref="Orientation"/>.</param>
        /// <returns>The size of all the child elements.</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size newSize = new Size();
            // cleared in the finally block, so a child whose Measure throws cannot leave the flag
            // set.
            _inMeasure = true;
            try
            {
                UIElementCollection children = InternalChildren;
                bool isHorizontal = (Orientation == Orientation.Horizontal);
                // children are unconstrained along the orientation axis so each reports its
                // natural length, while the cross axis keeps the available size.
                Size childSize = availableSize;
                if (isHorizontal)
                {
                    childSize.Width = double.PositiveInfinity;
                }
                else
                {
                    childSize.Height = double.PositiveInfinity;
                }
                for (int i = 0, count = children.Count; i < count; i++)
                {
                    UIElement child = children[i];

                    child.Measure(childSize);
                    Size size = child.DesiredSize;

                    if (isHorizontal)
                    {
                        // lengths add up along the axis, and the cross size is the largest child.
                        newSize.Width += size.Width;
                        newSize.Height = Math.Max(newSize.Height, size.Height);
                    }
                    else
                    {
                        newSize.Width = Math.Max(newSize.Width, size.Width);
                        newSize.Height += size.Height;
                    }
                }

                if (isHorizontal)
                {
                    // clamped so the panel never asks for more than it is offered. Under infinite
                    // space the full sum is returned.
                    newSize.Width = Math.Min(availableSize.Width, newSize.Width);
                }
                else
                {
                    newSize.Height = Math.Min(availableSize.Height, newSize.Height);
                }

                // from here on, a removed child changes Offset in OnVisualChildrenChanged.
                _isMeasured = true;
            }
            finally
            {
                _inMeasure = false;
            }

            return newSize;
        }

        /// <summary>
        /// Arranges the child elements of a <see cref="LoopPanel"/> during its second triggered layout pass.
        /// </summary>
        //counting h := Offset is the offset value of the LoopPanel representing the position of the pivotal item in relative terms from the origin 
        //in absolute terms, let w be the width of the pivotal item, and let p := RelativeOffset be the relative offset value representing the position of 
        //the pivot, and C be the width of this LoopPanel. the pivotal item begins its origin at q = (C * p) horizontal units from the left. the pivotal 
        //item's relative offset is h - ⌊h⌋, which is its relative distance from the origin. the distance 
        //from the left of the LoopPanel to its pivot is q := C * p in absolute terms, and (q/C = ((C * p)/C) = p) in relative terms. therefore, the 
        //distance away from the origin of the pivotal item when outside of the origin is q - w * (h - ⌊h⌋)
        protected override Size ArrangeOverride(Size finalSize)
        {
            UIElementCollection children = InternalChildren;
            bool isHorizontal = (Orientation == Orientation.Horizontal);
            Rect arrangeRect = new Rect();
            double childSize = 0.0;
            int childrenCount = children.Count;
            Rect surface = new Rect(finalSize);
            double boundary = 0.0;
            double antiboundary = 0.0;
            int front = 0;
            int rear = 0;

            // stays -1 when there are no children, and in that case nothing is arranged.
            PivotalChildIndex = -1;

            if (childrenCount > 0)
            {
                //bring the offset back within the range of ItemCount
                double localOffset = Offset % childrenCount;

                // C# % keeps the sign of the dividend, so -1.3 % 5 is -1.3; adding 5 gives 3.7.
                // The second % turns a sum that rounds up to exactly the count back into 0.
                if (localOffset < 0.0)
                {
                    localOffset = (localOffset + childrenCount) % childrenCount;
                }

                // the integer part picks the pivotal child and the fraction shifts it back by that
                // share of its own length.
                PivotalChildIndex = (int)localOffset;

                // the nearest neighbours on each side, wrapping around the ends of the collection.
                front = (PivotalChildIndex + 1) % childrenCount;
                rear = (PivotalChildIndex == 0 ? childrenCount - 1 : PivotalChildIndex - 1);

                UIElement child = children[PivotalChildIndex];

                if (isHorizontal)
                {
                    childSize = child.DesiredSize.Width;
                    // for example, a width of 400, a RelativeOffset of 0.5, a child of 100 and a
                    // fraction of 0.25 give X = 200 - 25 = 175. The cross axis is stretched to at
                    // least the final size.
                    arrangeRect.X = (finalSize.Width * RelativeOffset) - (childSize * (localOffset - Math.Truncate(localOffset)));
                    arrangeRect.Width = childSize;
                    // boundary is the trailing edge that the next front child starts at, and
                    // antiboundary is the leading edge that the next rear child ends at.
                    boundary = arrangeRect.X + childSize;
                    antiboundary = arrangeRect.X;
                    arrangeRect.Height = Math.Max(finalSize.Height, child.DesiredSize.Height);
                }
                else
                {
                    childSize = child.DesiredSize.Height;
                    arrangeRect.Y = (finalSize.Height * RelativeOffset) - (childSize * (localOffset - Math.Truncate(localOffset)));
                    arrangeRect.Height = childSize;
                    boundary = arrangeRect.Y + childSize;
                    antiboundary = arrangeRect.Y;
                    arrangeRect.Width = Math.Max(finalSize.Width, child.DesiredSize.Width);
                }
                child.Arrange(arrangeRect);
            }

            bool stopFront = false;
            bool stopRear = false;

            //perform subsequent extrapolations individually, with each step producing an element's arrangement relative to its predecessor
            for (int step = 1; step < childrenCount; step++)
            {
                // odd steps place a child after the front edge and even steps place one before the
                // rear edge. The n-1 steps give every child other than the pivot exactly one
                // arrange per pass.
                bool advance = (step % 2 == 1);

                // while stopping advance, continue lagging by setting advance as false
                if (advance && stopFront && !stopRear)
                {
                    // once one side has run off the surface, the remaining steps all go to the
                    // other side until it stops too.
                    advance = false;
                }
                else if (!advance && stopRear && !stopFront)
                {
                    advance = true;
                }

                //element index as well as position decrement or increment
                int childIndex = front;

                //step through the children flip-flopping between extrapolating from the front and the rear
                if (advance)
                {
                    front = (front + 1) % childrenCount;
                }
                else
                {
                    childIndex = rear;
                    rear = rear > 0 ? rear - 1 : childrenCount - 1;
                }

                // childIndex holds the index taken before front or rear moved on.
                UIElement child = children[childIndex];
                bool onSurface = false;

                // after both sides have stopped, no child can be visible, so each remaining child
                // falls through to the zero-size arrange below.
                if (!(stopFront && stopRear))
                {
                    if (isHorizontal)
                    {
                        childSize = child.DesiredSize.Width;
                        if (advance)
                        {
                            arrangeRect.X = boundary;
                        }
                        else
                        {
                            arrangeRect.X = antiboundary - childSize;
                        }
                        arrangeRect.Width = childSize;
                        arrangeRect.Height = Math.Max(finalSize.Height, child.DesiredSize.Height);
                    }
                    else
                    {
                        childSize = child.DesiredSize.Height;
                        if (advance)
                        {
                            arrangeRect.Y = boundary;
                        }
                        else
                        {
                            arrangeRect.Y = antiboundary - childSize;
                        }
                        arrangeRect.Height = childSize;
                        arrangeRect.Width = Math.Max(finalSize.Width, child.DesiredSize.Width);
                    }

                    Rect intersection = Rect.Intersect(arrangeRect, surface);

                    // Rect.Intersect returns Empty when there is no overlap, but a child that only
                    // touches an edge gives a zero-area rect. The area threshold treats that child
                    // as outside.
                    if (!intersection.IsEmpty && intersection.Width * intersection.Height > 1.0e-10)
                    {
                        if (isHorizontal)
                        {
                            if (advance)
                            {
                                boundary = arrangeRect.X + childSize;
                            }
                            else
                            {
                                antiboundary = arrangeRect.X;
                            }
                        }
                        else
                        {
                            if (advance)
                            {
                                boundary = arrangeRect.Y + childSize;
                            }
                            else
                            {
                                antiboundary = arrangeRect.Y;
                            }
                        }
                        child.Arrange(arrangeRect);
                        onSurface = true;
                    }
                    else
                    {
                        // the first child to leave the surface stops its side. It is arranged
                        // below at zero size rather than here.
                        if (advance)
                        {
                            stopFront = true;
                        }
                        else
                        {
                            stopRear = true;
                        }
                    }
                }
                if (!onSurface)
                {
                    // off-surface children are still arranged, collapsed to zero size at the spot
                    // they would occupy. The boundary keeps advancing by their desired length so
                    // later positions stay in sequence.
                    if (advance && stopFront)
                    {
                        if (isHorizontal)
                        {
                            arrangeRect.X = boundary;
                            boundary = arrangeRect.X + child.DesiredSize.Width;
                        }
                        else
                        {
                            arrangeRect.Y = boundary;
                            boundary = arrangeRect.Y + child.DesiredSize.Height;
                        }
                        arrangeRect.Width = 0.0;
                        arrangeRect.Height = 0.0;
                        child.Arrange(arrangeRect);
                    }
                    else if (!advance && stopRear)
                    {
                        if (isHorizontal)
                        {
                            arrangeRect.X = antiboundary - child.DesiredSize.Width;
                            antiboundary = arrangeRect.X;
                        }
                        else
                        {
                            arrangeRect.Y = antiboundary - child.DesiredSize.Height;
                            antiboundary = arrangeRect.Y;
                        }
                        arrangeRect.Width = 0.0;
                        arrangeRect.Height = 0.0;
                        child.Arrange(arrangeRect);
                    }
                }
            }

            // the panel always takes the whole final size, whatever the children cover.
            return finalSize;
        }

        /// <summary>
        /// Invoked when the visual tree of this panel has changed.
        /// </summary>
        /// <param name="visualAdded">The element that was added, or null.</param>
        /// <param name="visualRemoved">The element that was removed, or null.</param>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            // changes made during measure, or before the first measure, leave Offset untouched.
            if (!_inMeasure && _isMeasured)
            {
                int itemCount = InternalChildren.Count;
                if (visualRemoved != null && itemCount > 0)
                {
                    Offset -= itemCount * ((int)Offset / itemCount + (Offset < 0.0 ? -1 : 0));
                }
            }

            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
        }

        /// <summary>
        /// Responds to the <see cref="System.Windows.FrameworkElement.RequestBringIntoViewEvent"/> by command of each of its instances deriving from <see cref="LoopPanel"/>.
        /// </summary>
        //walks up the visual parents of the target until an element within this panel's internal children collection is found
        //then, the contents scroll until the bounds of that child lie within the panel's viewport
        private static void OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // the handler is registered only for LoopPanel, so sender is always a LoopPanel or a
            // type derived from it.
            LoopPanel panel = sender as LoopPanel;
            DependencyObject container = e.TargetObject;

            // requests aimed at the panel itself are not forwarded to children.
            if (panel.BringChildrenIntoView && container != panel)
            {
                UIElement child = null;
                //find the child of the panel to be transformed
                while (container != null)
                {
                    // walks up from the target to the direct child of this panel that contains it.
                    if (container is UIElement && panel.InternalChildren.Contains(container as UIElement))
                    {
                        child = container as UIElement;
                        break;
                    }
                    //keep looking, whether is a container or not
                    container = VisualTreeHelper.GetParent(container);
                    //it is a poor sign of finding a match and more likely that it isn't found at all, so stop if it reaches back to the panel before searching beyond
                    if (container == panel)
                    {
                        break;
                    }
                }

                if (child != null && panel.InternalChildren.Contains(child))
                {
                    // marked handled so ancestors such as a ScrollViewer do not scroll for the
                    // same request.
                    e.Handled = true;

                    GeneralTransform intermediate = child.TransformToAncestor(panel);
                    // the child's bounds in panel coordinates, then clipped to the panel's
                    // rendered area.
                    Rect bounds = intermediate.TransformBounds(new Rect(new Point(0, 0), child.RenderSize));
                    Rect intersection = Rect.Intersect(new Rect(new Point(0.0, 0.0), panel.RenderSize), bounds);

                    // a child that is already fully visible causes no scroll.
                    if (!DoubleHelper.AreVirtuallyEqual(bounds, intersection))
                    {
                        if (!intersection.IsEmpty)
                        {
                            // for partly visible children, if the leading edges match, the child
                            // is cut off at the trailing end; scroll forward by the hidden part,
                            // less any excess over the panel's length. For example, a 400-pixel
                            // panel and a 100-pixel child at 350 scroll 50. Otherwise scroll back
                            // by the negative gap, so a child at -30 scrolls -30.
                            panel.Scroll(panel.Orientation == Orientation.Horizontal ? (DoubleHelper.AreVirtuallyEqual(bounds.X, intersection.X) ? bounds.Width - intersection.Width + Math.Min(0.0, panel.RenderSize.Width - bounds.Width) : (bounds.X - intersection.X)) : (DoubleHelper.AreVirtuallyEqual(bounds.Y, intersection.Y) ? bounds.Height - intersection.Height + Math.Min(0.0, panel.RenderSize.Height - bounds.Height) : (bounds.Y - intersection.Y)));
                        }
                        else
                        {
                            // for children entirely outside, a child before the start scrolls by
                            // its negative X. A child past the end scrolls until its far edge
                            // meets the panel end, so a 400-pixel panel and a child spanning 500
                            // to 600 scroll 200.
                            panel.Scroll(panel.Orientation == Orientation.Horizontal ? (DoubleHelper.StrictlyLessThan(bounds.Right, 0.0) ? bounds.X : bounds.Right - panel.RenderSize.Width + Math.Min(0.0, panel.RenderSize.Width - bounds.Width)) : (DoubleHelper.StrictlyLessThan(bounds.Bottom, 0.0) ? bounds.Y : bounds.Bottom - panel.RenderSize.Height + Math.Min(0.0, panel.RenderSize.Height - bounds.Height)));
                        }
                    }
                }
            }
        }
    }
}
