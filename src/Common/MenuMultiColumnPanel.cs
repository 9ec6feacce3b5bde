/*
 * Lays out a menu's items in rows of a fixed column count, taking the count and the column width
 * from the current layout name rather than from the stored properties. When Mainpage is false the
 * layout comes from the last category in App.path. Otherwise, or when that category has no layout,
 * it comes from App.configViewModel. MeasureOverride and ArrangeOverride walk the children in the
 * same row order, stepping by Columns, so each row is as tall as its tallest child and rows stack
 * downward.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace dornedex.Common
{
	public class MenuMultiColumnPanel : Panel
	{
		public bool Mainpage {
			get {
				return (bool)GetValue(MainpageProperty);
			}
			set {
				SetValue(MainpageProperty, value);
			}
		}
		/// <summary>
		/// Maps a layout name to a count: "grid" gives 2, "grid3" gives 3 and "grid4" gives 4.
		/// "lowpanel4" and "lowpanel5" give one column per child or per category, and any other
		/// name gives 1. With Mainpage false, App.path must hold at least one category, since its
		/// last entry is read.
		/// </summary>
		public int Columns
		{
			get {
				if (!Mainpage) {
					Categoria c = App.path[App.path.Count-1];
					if (c.layout != null) {
						if (c.layout.Equals("grid")) 
							return 2;
						else if (c.layout.Equals("grid3"))
							return 3;
						else if (c.layout.Equals("grid4"))
							return 4;
						else if (c.layout.Equals("lowpanel4"))
							return c.child.Length;
						else if (c.layout.Equals("lowpanel5"))
							return c.child.Length;
						else
							return 1;
					}
				}
				
				if ((App.configViewModel != null) && (App.configViewModel.Layout != null)) {					
					if (App.configViewModel.Layout.Equals("grid")) 
						return 2;
					else if (App.configViewModel.Layout.Equals("grid3"))
						return 3;
					else if (App.configViewModel.Layout.Equals("grid4"))
						return 4;
					else if (App.configViewModel.Layout.Equals("lowpanel4"))
						return App.configViewModel.Categories.Count;
					else if (App.configViewModel.Layout.Equals("lowpanel5"))
						return App.configViewModel.Categories.Count;
					else
						return 1;					
				} else
					return 1;				
			}
			set
			{
				SetValue(ColumnsProperty, value);
			}
		}
		
		/// <summary>
		/// The width comes from App.getColumnWidthForLayout, using the same layout choice as
		/// Columns and the current orientation. It falls back to "list" when no layout is known.
		/// </summary>
		public double ColumnWidth
		{
			get {
				if (!Mainpage) {
					Categoria c = App.path[App.path.Count-1];
					if (c.layout != null)
						return App.getColumnWidthForLayout(c.layout, App.isPortrait());
				} 
				
				if ((App.configViewModel != null) && (App.configViewModel.Layout != null))
					return App.getColumnWidthForLayout(App.configViewModel.Layout, App.isPortrait());
				else
					return App.getColumnWidthForLayout("list", App.isPortrait());
			}
			set
			{
				SetValue(ColumnWidthProperty, value);
			}
		}
		
		/// <summary>
		/// Children are measured with the full available width, not ColumnWidth, and an unbounded
		/// height, so each reports its natural height. The desired width
		/// is always ColumnWidth * Columns, regardless of how many children there are.
		/// </summary>
		protected override Size MeasureOverride(Size availableSize)
		{
			Size desiredSize = new Size();
			Size infiniteSize = availableSize;
			infiniteSize.Height = double.PositiveInfinity;
			// Columns is read again on every pass of both loops, so it follows the current App
			// state rather than a cached value. Example: five children with Columns 2 form rows of
			// two, two and one, and the desired height is the sum of the three row maxima.
			for (int start = 0; start < this.Children.Count; start += Columns)
			{
				double height = 0;
				for (int i = 0; i < Columns; i++)
				{
					if (start + i >= this.Children.Count)
					{
						break;
					}
					var child = this.Children[start + i];
					if (child != null)
					{
						child.Measure(infiniteSize);
						height = Math.Max(height, child.DesiredSize.Height);
					}
				}
				desiredSize.Height += height;
			}
			desiredSize.Width = this.ColumnWidth * this.Columns;
			return desiredSize;
		}
		
		protected override Size ArrangeOverride(Size finalSize)
		{
			var children = this.Children;
			double currentHeight = 0;
			for (int start = 0; start < this.Children.Count; start += Columns)
			{
				double height = 0;
				for (int i = 0; i < Columns; i++)
				{
					if (start + i >= this.Children.Count)
					{
						break;
					}
					var child = children[start + i];
					if (child != null)
					{
						// Each child gets its own desired height, not the row height, and a width
						// of at least ColumnWidth. Example: with Columns 3 and ColumnWidth 150,
						// child 4 falls at start 3 and i 1, so it is placed at x 150 and at y
						// equal to the first row's height.
						Rect rect = new Rect(new Point(), finalSize);
						rect.X = (i * this.ColumnWidth);
						rect.Y += currentHeight;
						height = Math.Max(height, child.DesiredSize.Height);
						rect.Height = child.DesiredSize.Height;
						rect.Width = Math.Max(this.ColumnWidth, child.DesiredSize.Width);
						child.Arrange(rect);
					}
				}
				currentHeight += height;
			}
			return finalSize;
		}
		
		/// <summary>
		/// These dependency properties are registered. Mainpage reads and writes its own, so markup
		/// and bindings reach it; Columns and ColumnWidth are computed instead.
		/// </summary>
		public static readonly DependencyProperty MainpageProperty =
			DependencyProperty.Register("Mainpage", typeof(bool), typeof(MenuMultiColumnPanel),
			                            new PropertyMetadata(true));
		
		public static readonly DependencyProperty ColumnsProperty =
			DependencyProperty.Register("Columns", typeof(int), typeof(MenuMultiColumnPanel),
			                            new PropertyMetadata(1));
		
		public static readonly DependencyProperty ColumnWidthProperty =
			DependencyProperty.Register("ColumnWidth", typeof(double), typeof(MenuMultiColumnPanel),
			                            new PropertyMetadata(0d));

	}
}
