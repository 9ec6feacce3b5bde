// Stand-in for Microsoft.Xna.Framework.Media's MediaLibrary and Picture (XNA on Windows Phone 8): SavePicture writes the bytes into PhoneHost.SavedPicturesFolder.
using System;
using System.IO;
using Microsoft.Phone;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Picture
    {
        internal Picture() { }
    }

    public sealed class MediaLibrary
    {
        public Picture SavePicture(string name, Stream source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            var buffer = new MemoryStream();
            source.CopyTo(buffer);
            return SavePicture(name, buffer.ToArray());
        }

        /// <summary>
        /// Private in this stub; XNA's MediaLibrary exposes SavePicture(string, byte[]) publicly.
        /// </summary>
        Picture SavePicture(string name, byte[] imageBuffer)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
            if (imageBuffer == null) throw new ArgumentNullException(nameof(imageBuffer));
            string folder = PhoneHost.SavedPicturesFolder;
            Directory.CreateDirectory(folder);
            // The phone keeps every saved picture, so a repeated name gets a number.
            string baseName = System.IO.Path.GetFileNameWithoutExtension(name), ext = System.IO.Path.GetExtension(name);
            string path = System.IO.Path.Combine(folder, name);
            for (int i = 1; File.Exists(path); i++) path = System.IO.Path.Combine(folder, baseName + " (" + i + ")" + ext);
            File.WriteAllBytes(path, imageBuffer);
            PhoneHost.Tell("MediaLibrary.SavePicture: " + name + " (" + imageBuffer.Length + " bytes) -> " + path);
            return new Picture();
        }
    }
}
