using System;
using System.Drawing;
using System.IO;

namespace Dranetia.AccessControlIPC.Utility
{
    /// <summary>
    /// Conversions between the image bytes sent over IPC and images.
    /// </summary>
    public static class ImageConvert
    {
        /// <summary>
        /// Decodes image bytes.
        /// </summary>
        /// <returns>The image, or null for null or unreadable bytes.</returns>
        public static Image byteArrayToImage(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }

            try
            {
                using (MemoryStream ms = new MemoryStream(bytes))
                using (Image image = Image.FromStream(ms))
                {
                    // Bitmap copies the pixels, so the stream can be closed.
                    return new Bitmap(image);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
