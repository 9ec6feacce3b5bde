/*
 * Turns an image path from the config into a BitmapImage. It prefers a copy in isolated storage,
 * named by the MD5 hash of the path, and otherwise loads the image over the network.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;
using System.IO;

namespace dornedex
{
    public class Helper
    {
        public static BitmapImage getImage(String url)
        {
            // A null path gives null, which callers assign directly as an image source.
            if (url == null) return null;
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            // Storage errors while checking or reading the cached file are written to debug
            // output, and the method then returns null.
            try
            {
                if (store.FileExists(MD5Core.GetHashString(url)))
                {
                    try
                    {
                        BitmapImage img = new BitmapImage();
                        // The whole file is copied into memory and the file stream closed before
                        // SetSource, so the image does not hold the storage file open.
                        IsolatedStorageFileStream fileStream = store.OpenFile(MD5Core.GetHashString(url), FileMode.Open);
                        Byte[] data = new Byte[fileStream.Length];
                        fileStream.Read(data, 0, data.Length);
                        fileStream.Dispose();
                        MemoryStream mem = new MemoryStream(data);
                        img.SetSource(mem);
                        return img;
                    }
                    catch (IsolatedStorageException ex)
                    {
                        System.Diagnostics.Debug.WriteLine(ex.Message);
                    }
                }
                else
                {
                    Uri uri;
                    // A path not starting with "http" is treated as relative to App.baseURL;
                    // "https" paths also pass this check.
                    if (!url.StartsWith("http"))
                        uri = new Uri(App.baseURL + url, UriKind.Absolute);
                    else
                        uri = new Uri(url, UriKind.Absolute);

                    BitmapImage img = new BitmapImage(uri);
                    return img;
                }
            }
            catch (IsolatedStorageException isex)
            {
                System.Diagnostics.Debug.WriteLine(isex.Message);
            }
            return null;
        }
    }
}
