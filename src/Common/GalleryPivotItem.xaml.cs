/*
 * Lets the user zoom and pan one image inside a pivot item. Pinching scales around the fingers, a
 * double tap toggles between 1x and 2x, and dragging either pans a zoomed image within LayoutRoot
 * or shifts the canvas while unzoomed. _imageScale and _imageTranslation hold the running zoom and
 * pan that UpdatePicture and UpdatePictureTap write into the image's CompositeTransform, while the
 * drag, gesture and layout handlers read myTransform. Hit testing on the enclosing pivot is
 * switched off when a gesture begins and back on when it completes. While unzoomed, the layout
 * handlers give the root and the image fixed sizes chosen by orientation and by the current
 * category's layout.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace dornedex.Common
{
    public partial class GalleryPivotItem : UserControl
    {
        /// <summary>
        /// Running zoom of the image, kept above 1 while zoomed; any update that would bring it to
        /// 1 or below resets it to exactly 1.
        /// </summary>
        private double _imageScale = 1;
        /// <summary>
        /// Running pan written into the transform; it returns to (0,0) whenever the scale returns
        /// to 1.
        /// </summary>
        private System.Windows.Point _imageTranslation = new System.Windows.Point(0, 0);
        /// <summary>
        /// Finger positions relative to itemImage at the last pinch event, used to work out the
        /// next step's pan.
        /// </summary>
        private System.Windows.Point _fingerOne;
        private System.Windows.Point _fingerTwo;
        /// <summary>
        /// DistanceRatio seen at the previous pinch delta, reset to 1 at pinch start; OnDoubleTap
        /// also reads and writes it to choose between zooming in and out.
        /// </summary>
        public double _previousScale = 1;
        /// <summary>
        /// Horizontal shift that unzoomed drags add to canvasTransform.X during one gesture;
        /// OnGestureCompleted subtracts it so the canvas springs back.
        /// </summary>
        private double _offset = 0;

        public GalleryPivotItem()
        {
            InitializeComponent();
        }

        #region ImageScaleAndTranslateTransforms
        private void OnPinchStarted(object s, Microsoft.Phone.Controls.PinchStartedGestureEventArgs e)
        {
            _fingerOne = e.GetPosition(itemImage, 0);
            _fingerTwo = e.GetPosition(itemImage, 1);
            _previousScale = 1;
        }

        private void OnPinchDelta(object s, PinchGestureEventArgs e)
        {
            // DistanceRatio is measured from the start of the pinch, so dividing by the previous
            // ratio leaves only this step's change: ratios 1.2 then 1.5 give factors 1.2 and 1.25,
            // whose product is 1.5.
            double factor = e.DistanceRatio / _previousScale;

            System.Windows.Point currentFingerOne = e.GetPosition(itemImage, 0);
            System.Windows.Point currentFingerTwo = e.GetPosition(itemImage, 1);
            System.Windows.Point offset = GetTranslationOffset(currentFingerOne, currentFingerTwo, _fingerOne, _fingerTwo, _imageTranslation, factor);

            // Stored only after the offset is computed, so the next delta measures movement from
            // these positions.
            _fingerOne = currentFingerOne;
            _fingerTwo = currentFingerTwo;
            _previousScale = e.DistanceRatio;

            UpdatePicture(factor, offset);
        }

        private void OnDoubleTap(object s, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            double newscale = 1;
            // Toggles between zooms: at or below 1 the image goes to 2x, otherwise back to 1x.
            // After a pinch this holds the last DistanceRatio, so a pinch that ended with the
            // fingers spread apart makes the next double tap zoom out.
            if (_previousScale <= 1) newscale = 2;

            _previousScale = newscale;

            UpdatePictureTap(newscale, e.GetPosition(this));
        }

        private void OnTap(object s, Microsoft.Phone.Controls.GestureEventArgs e) 
        {
        }

        /// <summary>
        /// Sets an absolute scale rather than multiplying, and moves the pan by minus the tap
        /// position relative to this control. The vertical pan is applied only when the scaled
        /// image is taller than LayoutRoot and is otherwise pinned at 0. A scale of 1 or below
        /// restores identity.
        /// </summary>
        private void UpdatePictureTap(double newscale, System.Windows.Point delta)
        {
            CompositeTransform transform = (CompositeTransform)itemImage.RenderTransform;

            if (newscale > 1)
            {
                _imageScale = newscale;

                _imageTranslation = new System.Windows.Point(_imageTranslation.X - delta.X, _imageTranslation.Y - delta.Y);

                transform.ScaleX = _imageScale;
                transform.ScaleY = _imageScale;
                transform.TranslateX = _imageTranslation.X;

                // Reads ScaleY from myTransform rather than from the local transform to get the
                // scaled height.
                double height = itemImage.ActualHeight * myTransform.ScaleY;
                if (height > LayoutRoot.ActualHeight)
                    transform.TranslateY = _imageTranslation.Y;
                else transform.TranslateY = 0;
            }
            else
            {
                transform.TranslateX = 0;
                transform.TranslateY = 0;
                transform.ScaleX = transform.ScaleY = 1;
                _imageScale = 1;
                _imageTranslation = new System.Windows.Point(0, 0);
            }
        }

        /// <summary>
        /// Multiplies the running scale by the step factor and adds the step's pan. If the product
        /// would be 1 or below, everything resets to identity instead: a scale of 1.5 with a factor
        /// of 0.6 gives 0.9, so the image returns to scale 1 and pan (0,0).
        /// </summary>
        private void UpdatePicture(double scaleFactor, System.Windows.Point delta)
        {
            double newscale = _imageScale * scaleFactor;

            CompositeTransform transform = (CompositeTransform)itemImage.RenderTransform;

            if (newscale > 1)
            {
                _imageScale *= scaleFactor;

                _imageTranslation = new System.Windows.Point(_imageTranslation.X + delta.X, _imageTranslation.Y + delta.Y);

                transform.ScaleX = _imageScale;
                transform.ScaleY = _imageScale;
                transform.TranslateX = _imageTranslation.X;
                transform.TranslateY = _imageTranslation.Y;
            }
            else
            {
                transform.TranslateX = 0;
                transform.TranslateY = 0;
                transform.ScaleX = transform.ScaleY = 1;
                _imageScale = 1;
                _imageTranslation = new System.Windows.Point(0, 0);
            }
        }

        /// <summary>
        /// For each finger, scales the vector from the old finger position to the current
        /// translation by the step factor and re-anchors it at the new finger. It then averages the
        /// two points and returns their change from the current translation. Example: translation
        /// (0,0), fingers unmoved at (100,100) and (200,200), factor 2: the points are (-100,-100)
        /// and (-200,-200), and their mean (-150,-150) is returned.
        /// </summary>
        private System.Windows.Point GetTranslationOffset(System.Windows.Point currentFingerOne, System.Windows.Point currentFingerTwo, System.Windows.Point oldFingerOne, System.Windows.Point oldFingerTwo, System.Windows.Point currentPosition, double scale)
        {
            System.Windows.Point offsetOne = new System.Windows.Point(currentFingerOne.X + (currentPosition.X - oldFingerOne.X) * scale, currentFingerOne.Y + (currentPosition.Y - oldFingerOne.Y) * scale);
            System.Windows.Point offsetTwo = new System.Windows.Point(currentFingerTwo.X + (currentPosition.X - oldFingerTwo.X) * scale, currentFingerTwo.Y + (currentPosition.Y - oldFingerTwo.Y) * scale);
            System.Windows.Point newPos = new System.Windows.Point((offsetOne.X + offsetTwo.X) / 2, (offsetOne.Y + offsetTwo.Y) / 2);

            return new System.Windows.Point(newPos.X - currentPosition.X, newPos.Y - currentPosition.Y);
        }
        #endregion

        /// <summary>
        /// When zoomed, walks five parents up the visual tree to the Pivot and switches off hit
        /// testing on the Pivot and the PivotItem; each cast throws if the tree has a different
        /// shape. When unzoomed, only this control stops hit testing.
        /// </summary>
        private void OnGestureBegin(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            if (myTransform.ScaleX > 1)
            {
                PivotItem parent = (PivotItem)VisualTreeHelper.GetParent(this);
                Grid root = (Grid)VisualTreeHelper.GetParent(parent);
                ItemsPresenter itempresenter = (ItemsPresenter)VisualTreeHelper.GetParent(root);
                Grid topmostgrid = (Grid)VisualTreeHelper.GetParent(itempresenter);
                Pivot topPivot = (Pivot)VisualTreeHelper.GetParent(topmostgrid);

                topPivot.IsHitTestVisible = false;
                parent.IsHitTestVisible = false;
            }
            else
            {
                IsHitTestVisible = false;
            }
        }

        /// <summary>
        /// The sender is cast to Image to get its size. While zoomed, TranslateX is clamped to the
        /// range from LayoutRoot width minus the scaled width up to 0; for example, a root of 480
        /// and a scaled width of 960 allow -480 to 0. While unzoomed, the canvas itself moves and
        /// the shift is added to _offset.
        /// </summary>
        private void OnDragDelta(object sender, DragDeltaGestureEventArgs e) 
        {
            Image img = sender as Image;
            var width = img.ActualWidth * myTransform.ScaleX;
            var height = img.ActualHeight * myTransform.ScaleY;
   
            if (myTransform.ScaleX > 1) 
            {
                if (myTransform.TranslateX >= 0)
                    myTransform.TranslateX = Math.Max(LayoutRoot.ActualWidth - width, Math.Min(0, myTransform.TranslateX + e.HorizontalChange));
                else
                    myTransform.TranslateX = Math.Max(LayoutRoot.ActualWidth - width, Math.Min(0, myTransform.TranslateX + e.HorizontalChange));
            } 
            else 
            {
                canvasTransform.X += e.HorizontalChange;
                _offset += e.HorizontalChange;
            }

            // Vertical panning happens only when the scaled image is taller than LayoutRoot, with
            // the same kind of clamp applied to TranslateY.
            if (height > LayoutRoot.ActualHeight)
            {
                if (myTransform.TranslateY >= 0)
                    myTransform.TranslateY = Math.Max(LayoutRoot.ActualHeight - height, Math.Min(0, myTransform.TranslateY + e.VerticalChange));
                else 
                    myTransform.TranslateY = Math.Max(LayoutRoot.ActualHeight - height, Math.Min(0, myTransform.TranslateY + e.VerticalChange));
            }
        }

        /// <summary>
        /// Undoes the unzoomed canvas shift, then turns hit testing back on for the Pivot, the
        /// PivotItem and this control, which covers whichever of them OnGestureBegin switched off.
        /// </summary>
        private void OnGestureCompleted(object sender, Microsoft.Phone.Controls.GestureEventArgs e) 
        {
            if (myTransform.ScaleX <= 1) 
            {
                canvasTransform.X -= _offset;
                _offset = 0;
            }
            PivotItem parent = (PivotItem)VisualTreeHelper.GetParent(this);
            Grid root = (Grid)VisualTreeHelper.GetParent(parent);
            ItemsPresenter itempresenter = (ItemsPresenter)VisualTreeHelper.GetParent(root);
            Grid topmostgrid = (Grid)VisualTreeHelper.GetParent(itempresenter);
            Pivot topPivot = (Pivot)VisualTreeHelper.GetParent(topmostgrid);

            topPivot.IsHitTestVisible = true;
            parent.IsHitTestVisible = true;
            IsHitTestVisible = true;
        }

        /// <summary>
        /// Reads the category at the end of App.path, so that list must not be empty. While
        /// unzoomed, this gives LayoutRoot a fixed landscape size and hides the system tray. In
        /// portrait it gives a fixed width, a height that is smaller for the slider layout, and
        /// shows the tray.
        /// </summary>
        private void LayoutRoot_LayoutUpdated(object sender, EventArgs e)
        {
            Categoria category = App.path[App.path.Count - 1];
                if (myTransform.ScaleX <= 1) 
                {
                    PhoneApplicationFrame rootFrame = Application.Current.RootVisual as PhoneApplicationFrame;
                    switch (rootFrame.Orientation) {
                        case PageOrientation.Landscape: 
                        case PageOrientation.LandscapeLeft:
                        case PageOrientation.LandscapeRight: {
                                LayoutRoot.Width = 768;
                                LayoutRoot.Height = 480;
                                SystemTray.IsVisible = false;
                                break;
                        }
                        default: {
                                LayoutRoot.Width = 480;
                                if (category.layout != null && category.layout.Equals("slider")) 
                                    LayoutRoot.Height = 559;
                                else 
                                    LayoutRoot.Height = 639;
                                SystemTray.IsVisible = true;
                                break;
                        }
                    }
                }
        }

        /// <summary>
        /// While unzoomed, sizes the image the same way LayoutRoot_LayoutUpdated sizes the root.
        /// Otherwise it returns myTransform, the stored scale, the pinch ratio and the pan to
        /// identity, so a layout pass while zoomed drops the zoom.
        /// </summary>
        private void itemImage_LayoutUpdated(object sender, EventArgs e) 
        {
            Categoria category = App.path[App.path.Count - 1];
            if (myTransform.ScaleX <= 1)
            {
                    PhoneApplicationFrame rootFrame = Application.Current.RootVisual as PhoneApplicationFrame;
                    switch (rootFrame.Orientation)
                    {
                        case PageOrientation.Landscape:
                        case PageOrientation.LandscapeLeft:
                        case PageOrientation.LandscapeRight:
                            {
                                itemImage.Width = 768;
                                itemImage.Height = 480;
                                break;
                            }
                        default:
                            {
                                itemImage.Width = 480;
                                if (category.layout != null && category.layout.Equals("slider")) 
                                    itemImage.Height = 559;
                                else 
                                    itemImage.Height = 639;
                                break;
                            }
                    }
            }
            else
            {
                myTransform.ScaleY = myTransform.ScaleX = 1;
                myTransform.TranslateY = myTransform.TranslateX = 0;
                _imageScale = _previousScale = 1;
                _imageTranslation = new System.Windows.Point(0, 0);
            }
        }
    }
}
