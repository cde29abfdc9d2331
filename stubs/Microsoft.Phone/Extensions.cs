// Stand-in for the Windows Phone SDK's picture extensions, done with WPF's imaging classes.
using System.IO;
using System.Windows.Media;

namespace System.Windows.Media.Imaging {
    public static class Extensions {
        /// <summary>Writes the picture scaled to width x height as JPEG at the given quality.</summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality) {
            var scaled = new TransformedBitmap(bitmap, new ScaleTransform(
                (double)targetWidth / bitmap.PixelWidth, (double)targetHeight / bitmap.PixelHeight));
            var encoder = new JpegBitmapEncoder { QualityLevel = quality };
            encoder.Frames.Add(BitmapFrame.Create(scaled));
            encoder.Save(targetStream);
        }

        public static void SetSource(this BitmapImage image, Stream streamSource) {
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = streamSource;
            image.EndInit();
        }
    }
}
