/*
 * Exercises the photo gallery: three thumbnails per row, a pivot that wraps from the last picture
 * to the first, zoom by double-tap and pinch, and saving the cached copy of the shown picture,
 * including a save that fails. A helper walks the visual tree.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Media;
using Microsoft.Phone;
using Phone;
using Xunit;

namespace dornedex.Tests
{
    public class GalleryTests : PhoneTest
    {
        [Fact]
        public void ThumbnailsInThreeColumnsSliderWrapsZoomsAndSavesTheCachedImage()
        {
            Open("demo");
            string screen = phone.Do("select MainListBox 2");
            // Items 2 and 3 fall at the end of row 0 and the start of row 1, which shows three
            // thumbnails per row.
            Assert.Contains("item 2 (col 2, row 0):", screen);
            Assert.Contains("item 3 (col 0, row 1):", screen);

            screen = phone.Do("select MainListBox 3");
            Assert.Contains("text PageTitle: The tower", screen);
            Assert.Contains("pivot pivotGallery: item 3 of 4", screen);
            // Next from item 3 of 4, the last one, wraps around to item 0.
            screen = phone.Do("click NextButton");
            Assert.Contains("pivot pivotGallery: item 0 of 4", screen);
            Assert.Contains("text PageTitle: The square", screen);
            Assert.Contains("image itemImage: http://www.mobileplatform.example/images/gallery/1.png", screen);

            // The same transform is read after each gesture: a double-tap toggles the scale
            // between 1 and 2, and a pinch sets it to the given factor.
            var zoom = (CompositeTransform)phone.Find("itemImage").RenderTransform;
            phone.Do("gesture itemImage doubletap 100 100");
            Assert.Equal(2, zoom.ScaleX);
            phone.Do("gesture itemImage doubletap 100 100");
            Assert.Equal(1, zoom.ScaleX);
            phone.Do("gesture itemImage pinch 1.5");
            Assert.Equal(1.5, zoom.ScaleX);

            // Save writes the cached image of the picture shown, here marked to tell it apart.
            byte[] shown = { 1, 2, 3 };
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            // The cached file is named by the MD5 hash string of the picture's address, inside the
            // CachedImages folder.
            string cachedFile = "CachedImages\\" + MD5Core.GetHashString(App.xmlFeedViewModel.Items[0].content);
            using (var cached = store.OpenFile(cachedFile, FileMode.Create))
                cached.Write(shown, 0, shown.Length);
            PhoneHost.SavedPicturesFolder = Path.Combine(Path.GetTempPath(), "dornedex-test-pictures-" + Path.GetRandomFileName());
            phone.Do("click ShareButton");
            phone.Do("click SaveButton");
            Assert.Equal(shown, File.ReadAllBytes(Path.Combine(PhoneHost.SavedPicturesFolder, "SavedPic.jpg")));
            Directory.Delete(PhoneHost.SavedPicturesFolder, true);

            // A save that fails (here the pictures folder cannot be made) closes the panel and the file.
            File.WriteAllText(PhoneHost.SavedPicturesFolder, "");
            phone.Do("click ShareButton");
            string failed = phone.Do("click SaveButton");
            Assert.DoesNotContain("exception", failed);
            Assert.DoesNotContain("SaveButton", failed);
            // FileShare.None throws if the failed save left the cached file open, so this line
            // proves the file was released.
            using (store.OpenFile(cachedFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
            File.Delete(PhoneHost.SavedPicturesFolder);
        }
    }

    static class Visuals
    {
        /// <summary>The elements of type T below d (visual tree, depth first).</summary>
        public static IEnumerable<T> Descendants<T>(DependencyObject d) where T : DependencyObject
        {
            // Each child is yielded before its own descendants, which gives pre-order; the
            // recursion goes as deep as the tree.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(d, i);
                if (child is T t) yield return t;
                foreach (T below in Descendants<T>(child)) yield return below;
            }
        }
    }
}
