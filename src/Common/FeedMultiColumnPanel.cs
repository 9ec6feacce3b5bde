/*
 * Lays out child elements in rows of one to three columns, with the count and width chosen from
 * the layout string of the last category in App.path and from the isFeed flag. MeasureOverride and
 * ArrangeOverride walk the children in the same row-major order. Each row is as tall as its
 * tallest child's desired height, and rows stack from top to bottom. Columns and ColumnWidth are
 * worked out from App state on every read, so a change of App.path or orientation shows at the
 * next layout pass.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace dornedex.Common
{
    public class FeedMultiColumnPanel : Panel
    {
        #region isFeed
        /// <summary>
        /// Selects which mapping Columns and ColumnWidth use. When true, the default, a "grid"
        /// category gives two columns and any other layout gives one. When false, "grid" gives
        /// three.
        /// </summary>
        public static readonly DependencyProperty isFeedProperty = DependencyProperty.Register("Feed",
                                                                                        typeof(bool),
                                                                                        typeof(FeedMultiColumnPanel),
                                                                                        new PropertyMetadata(true));
        public bool isFeed
        {
            get { return (bool)GetValue(isFeedProperty); }
            set { SetValue(isFeedProperty, value); }
        }
        #endregion

        #region Columns
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register("Columns",
                                                                                                typeof(int),
                                                                                                typeof(FeedMultiColumnPanel),
                                                                                                new PropertyMetadata(1));

        /// <summary>
        /// The getter computes the count from the last entry of App.path, while the setter writes
        /// ColumnsProperty. Example: isFeed true and a last layout of "grid" gives 2. isFeed false
        /// with a null layout or an empty path gives 3. Any non-null layout other than "grid" gives
        /// 1 in both modes.
        /// </summary>
        public int Columns
        {
            get
            {
                if (isFeed)
                {
                    // 'GRID' 2 and 'LIST' 1
                    if (App.path.Count > 0)
                    {
                        Categoria cat = App.path[App.path.Count - 1];
                        if (cat.layout != null)
                        {
                            if (cat.layout.Equals("grid"))
                                return 2;
                            else
                                return 1;
                        }
                        else
                            return 1;
                    }
                    else
                        return 1;
                }
                else
                {
                    // 'GRID3' 3 and 'LIST' 1
                    if (App.path.Count > 0)
                    {
                        Categoria cat = App.path[App.path.Count - 1];
                        if (cat.layout != null)
                        {
                            if (cat.layout.Equals("grid"))
                                return 3;
                            else
                                return 1;
                        }
                        else
                            return 3;
                    }
                    else
                        return 3;
                }
            }
            set { SetValue(ColumnsProperty, value); }
        }
        #endregion

        #region ColumnWidth
        public static readonly DependencyProperty ColumnWidthProperty = DependencyProperty.Register("ColumnWidth",
                                                                                                typeof(double),
                                                                                                typeof(FeedMultiColumnPanel),
                                                                                                new PropertyMetadata(0.0));

        /// <summary>
        /// App.getColumnWidthForLayout resolves the width from a layout name and the current
        /// orientation. With isFeed true, the category's layout string is passed through as it is,
        /// or "list" when it is null or the path is empty. With isFeed false, "grid", a null layout
        /// and an empty path all map to "grid3", and anything else maps to "list".
        /// </summary>
        public double ColumnWidth
        {
            get 
            {
                
                if (isFeed)
                {
                    if (App.path.Count > 0)
                    {
                        Categoria cat = App.path[App.path.Count - 1];
                        if (cat.layout != null)
                        {
                            return App.getColumnWidthForLayout(cat.layout,App.isPortrait());
                        }
                        else
                            return App.getColumnWidthForLayout("list",App.isPortrait());
                    }
                    else
                        return App.getColumnWidthForLayout("list", App.isPortrait());
                }
                else
                {
                    // 'GRID3' 3 and 'LIST' 1
                    if (App.path.Count > 0)
                    {
                        Categoria cat = App.path[App.path.Count - 1];
                        if (cat.layout != null)
                        {
                            if (cat.layout.Equals("grid"))
                                return App.getColumnWidthForLayout("grid3", App.isPortrait());
                            else
                                return App.getColumnWidthForLayout("list", App.isPortrait());
                        }
                        else
                            return App.getColumnWidthForLayout("grid3", App.isPortrait());
                    }
                    else
                        return App.getColumnWidthForLayout("grid3", App.isPortrait());
                } 
            }
            set { SetValue(ColumnWidthProperty, value); }
        }
        #endregion

        private bool isPortrait()
        {
            PhoneApplicationFrame rootFrame = Application.Current.RootVisual as PhoneApplicationFrame;
            switch (rootFrame.Orientation)
            {
                case Microsoft.Phone.Controls.PageOrientation.Landscape:
                case Microsoft.Phone.Controls.PageOrientation.LandscapeRight:
                case Microsoft.Phone.Controls.PageOrientation.LandscapeLeft:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Steps through the children one row of Columns items at a time, and a short final row
        /// stops at the last child. Height is the sum of each row's tallest desired height. Width
        /// is ColumnWidth times Columns, whatever the children measure. Example: five children in
        /// two columns with heights 40/60, 50/30 and 20 give rows of 60, 50 and 20, for 130 in all.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            var measuredSize = new Size();
            Size byRowSize = availableSize;
            byRowSize.Height = double.PositiveInfinity;
            for (int i = 0; i < Children.Count; i += Columns)
            {
                double height = 0;
                for (int j = 0; j < Columns; j++)
                {
                    if (i + j >= Children.Count)
                        break;
                    UIElement child = Children[i + j];
                    if (child != null)
                    {
                        child.Measure(availableSize);                        
                        height = Math.Max(height, child.DesiredSize.Height);
                    }
                }
                measuredSize.Height += height;
            }
            measuredSize.Width = ColumnWidth * Columns;

            return measuredSize;
        }

        /// <summary>
        /// Repeats the row walk of MeasureOverride, so both passes need the same Columns value to
        /// agree. Each child gets X = column index times ColumnWidth, Y = the sum of earlier row
        /// heights, its own desired height, and a width of at least ColumnWidth. After each row, y
        /// advances by that row's tallest child. Example: with ColumnWidth 200, the second child of
        /// the third row sits at X 200, and its Y is the first two row heights added.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var children = Children;
            double y = 0;
            for (int i = 0; i < Children.Count; i += Columns)
            {
                double actualHeight = 0;
                for (int j = 0; j < Columns; j++)
                {
                    if (i + j >= Children.Count)
                        break;
                    UIElement child = children[i + j];
                    if (child != null)
                    {
                        var rect = new Rect(new Point(), finalSize);
                        rect.X = j * ColumnWidth;
                        rect.Y += y;
                        actualHeight = Math.Max(actualHeight, child.DesiredSize.Height);
                        rect.Height = child.DesiredSize.Height;
                        rect.Width = Math.Max(ColumnWidth, child.DesiredSize.Width);
                        child.Arrange(rect);
                    }
                }
                y += actualHeight;
            }
            // Returns the size it was given, not the height taken by the arranged rows.
            return finalSize;
        }
    }
}
