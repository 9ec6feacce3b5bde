/*
 * Lays out children in rows of Columns items. Each row is as tall as its tallest child, and each
 * child is placed at its column index times ColumnWidth. The Columns getter always returns 5, and
 * the ColumnWidth getter asks App.getColumnWidthForLayout for the lowpanel5 width in the current
 * orientation; neither getter returns the dependency property values. MeasureOverride and
 * ArrangeOverride walk the children in the same row order, so the measured heights match the
 * arranged positions.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace dornedex.Common
{
    public class TabBarMultiColumnPanel : Panel 
    {
        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register("Columns", typeof(int), typeof(TabBarMultiColumnPanel),
                                        new PropertyMetadata(1));

        public int Columns
        {
            get
            {
                return 5;
            }
            set
            {
                SetValue(ColumnsProperty, value);
            }
        }

        public static readonly DependencyProperty ColumnWidthProperty =
            DependencyProperty.Register("ColumnWidth", typeof(double), typeof(TabBarMultiColumnPanel),
                                        new PropertyMetadata(0.0));

        public double ColumnWidth
        {
            get
            {
                return App.getColumnWidthForLayout("lowpanel5", App.isPortrait());
            }
            set
            {
                SetValue(ColumnWidthProperty, value);
            }
        }

        /// <summary>
        /// Measures with unbounded height so each child reports its natural height. With 7 children
        /// the rows hold 5 and 2 items, and the height is the tallest of the first five plus the
        /// tallest of the last two. The width is ColumnWidth times 5.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)

        {
            Size resultSize = new Size { Height = 0 };

            Size availableElementSize = availableSize;
            availableElementSize.Height = double.PositiveInfinity;

            for (int i = 0; i < Children.Count; i += Columns)
            {
                double rowHeight = 0.0;

                for (int j = 0; j < Columns; j++)
                {
                    if (i + j >= Children.Count)
                        break;

                    UIElement element = Children[i + j];

                    if (element != null)
                    {
                        element.Measure(availableElementSize);
                        rowHeight = Math.Max(rowHeight, element.DesiredSize.Height);
                    }
                }

                resultSize.Height += rowHeight;
            }

            resultSize.Width = ColumnWidth * Columns;

            return resultSize;
        }

        /// <summary>
        /// Places the child in column j at j times ColumnWidth, for example column 3 at 288 when
        /// the width is 96. Each row starts below the tallest child of the rows above it. A child
        /// wider than ColumnWidth keeps its own width and runs into the next column.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var children = Children;
            double top = 0.0;

            for (int i = 0; i < Children.Count; i += Columns)
            {
                double rowHeight = 0.0;

                for (int j = 0; j < Columns; j++)
                {
                    if (i + j >= Children.Count)
                        break;

                    UIElement element = children[i + j];
                    if (element != null)
                    {
                        Rect bounds = new Rect(new Point(), finalSize);
                        bounds.X = j * ColumnWidth;
                        bounds.Y = bounds.Y + top;

                        rowHeight = Math.Max(rowHeight, element.DesiredSize.Height);

                        bounds.Height = element.DesiredSize.Height;
                        bounds.Width = Math.Max(ColumnWidth, element.DesiredSize.Width);

                        element.Arrange(bounds);
                    }
                }

                top += rowHeight;
            }

            return finalSize;
        }
    }
}
