/*
 * Lays out children left to right in rows that wrap at the available width, then shifts each row
 * by HorizontalContentAlignment. MeasureOverride adds up the row heights and takes the widest row
 * as the desired size. ArrangeOverride repeats the same wrap walk over each child's DesiredSize
 * and passes every finished row to ArrangeLine, which picks the row's start x and places its
 * children. Children set to Stretch share the width a row leaves over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DorsaTia.CustomControls
{
    /// <summary>
    /// https://stackoverflow.com/questions/6376221/how-can-i-create-a-wrappanel-with-horizontalcontentalignment
    /// </summary>
    public class AlignableWrapPanel : Panel
    {
        public HorizontalAlignment HorizontalContentAlignment
        {
            get
            {
                return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty);
            }
            set
            {
                SetValue(HorizontalContentAlignmentProperty, value);
            }
        }

        /// <summary>
        /// Defaults to Left. AffectsArrange means a change re-runs only the arrange pass, because
        /// alignment moves rows without changing the panel's desired size.
        /// </summary>
        public static readonly DependencyProperty HorizontalContentAlignmentProperty =
            DependencyProperty.Register(
                nameof(HorizontalContentAlignment),
                typeof(HorizontalAlignment),
                typeof(AlignableWrapPanel),
                new FrameworkPropertyMetadata(
                    HorizontalAlignment.Left,
                    FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Each child is measured against the full constraint, not the room left in its row.
        /// Example with width 100 and children 40, 50 and 30 wide: 40 and 50 share a row of 90;
        /// then 90 + 30 exceeds 100, so the 30 starts a second row. The result is 90 wide and as
        /// tall as both rows together.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size curLineSize = new Size();
            Size panelSize = new Size();
            UIElementCollection children = InternalChildren;
            int childrenCount = children.Count;

            for (int i = 0; i < childrenCount; i++)
            {
                UIElement child = children[i];
                child.Measure(constraint);
                Size childSize = child.DesiredSize;
                if (curLineSize.Width + childSize.Width > constraint.Width)
                {
                    //need to switch to another line                        
                    panelSize.Width = Math.Max(curLineSize.Width, panelSize.Width);
                    panelSize.Height += curLineSize.Height;
                    curLineSize = childSize;

                    // A child wider than the constraint is counted as a finished row of its own,
                    // and the next child starts from an empty row.
                    if (childSize.Width > constraint.Width)
                    {
                        //if the element is wider then the constraint - give it a separate line                            
                        panelSize.Width = Math.Max(childSize.Width, panelSize.Width);
                        panelSize.Height += childSize.Height;
                        curLineSize = new Size();
                    }
                }
                else
                {
                    curLineSize.Width += childSize.Width;
                    curLineSize.Height = Math.Max(childSize.Height, curLineSize.Height);
                }
            }

            // Closes the last open row, which adds nothing if the final child took a row of its
            // own.
            panelSize.Width = Math.Max(curLineSize.Width, panelSize.Width);
            panelSize.Height += curLineSize.Height;
            return panelSize;
        }


        /// <summary>
        /// Walks the children in the same order as MeasureOverride. firstInLine marks where the
        /// open row begins, and x holds that row's vertical offset.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            int firstInLine = 0;
            Size curLineSize = new Size();
            double x = 0;
            var children = InternalChildren;
            for (int i = 0; i < children.Count; i++)
            {
                var child = children[i];
                var sz = child.DesiredSize;

                if (curLineSize.Width + sz.Width > arrangeBounds.Width) //need to switch to another line
                {
                    // Places children firstInLine up to but not including i. The range is empty
                    // when the very first child already overflows.
                    ArrangeLine(x, curLineSize, arrangeBounds.Width, firstInLine, i);

                    x += curLineSize.Height;
                    curLineSize = sz;

                    if (sz.Width > arrangeBounds.Width || (child as FrameworkElement)?.HorizontalAlignment == HorizontalAlignment.Stretch) //if the element is wider then the constraint or stretches - give it a separate line                        
                    {
                        ArrangeLine(x, sz, arrangeBounds.Width, i, i + 1);
                        x += sz.Height;
                        curLineSize = new Size();
                        firstInLine = i + 1;
                    }
                    else
                    {
                        firstInLine = i;
                    }
                }
                else //continue to accumulate a line
                {
                    curLineSize.Width += sz.Width;
                    curLineSize.Height = Math.Max(sz.Height, curLineSize.Height);
                }
            }

            // Places the row still open after the loop, unless the last child was already placed
            // on a row of its own.
            if (firstInLine < children.Count)
                ArrangeLine(x, curLineSize, arrangeBounds.Width, firstInLine, children.Count);

            return arrangeBounds;
        }

        /// <summary>
        /// Places children start to end-1 on one row at height y. With bounds 200 and a row 150
        /// wide, Center starts at 25, Right starts at 50 and Left keeps 0. If any child in the row
        /// is Stretch, the row starts at 0 instead, and the 50 left over is split evenly among the
        /// stretch children.
        /// </summary>
        private void ArrangeLine(double y, Size lineSize, double boundsWidth, int start, int end)
        {
            var children = InternalChildren;
            double x = 0;
            if (HorizontalContentAlignment == HorizontalAlignment.Center)
            {
                x = (boundsWidth - lineSize.Width) / 2;
            }
            else if (HorizontalContentAlignment == HorizontalAlignment.Right)
            {
                x = boundsWidth - lineSize.Width;
            }

            var stretchChildren = new List<UIElement>();
            for (int i = start; i < end; i++)
            {
                var child = children[i];
                var el = child as FrameworkElement;
                if (el?.HorizontalAlignment == HorizontalAlignment.Stretch)
                {
                    stretchChildren.Add(child);
                }
            }

            var remainingSpace = boundsWidth - lineSize.Width;
            var stretchSpace = 0.0;
            if (stretchChildren.Any())
            {
                x = 0;
                stretchSpace = remainingSpace / stretchChildren.Count;
                // A row wider than the bounds leaves negative space, which is clamped so that
                // stretch children never shrink below their desired width.
                stretchSpace = stretchSpace >= 0.0 ? stretchSpace : 0.0;
            }

            for (int i = start; i < end; i++)
            {
                var child = children[i];
                double offsetX;
                if (stretchChildren.Contains(child))
                {
                    offsetX = child.DesiredSize.Width + stretchSpace;
                }
                else
                {
                    offsetX = child.DesiredSize.Width;
                }
                // Every child gets the full row height.
                child.Arrange(new Rect(x, y, offsetX, lineSize.Height));
                x += offsetX;
            }
        }
    }
}
