// Stand-in for ZXing.Net.Mobile (not the real library): the UWP BarcodeWriter, encoding with ZXing.Net and drawing the
// modules into a WriteableBitmap.
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.UI.Xaml.Media.Imaging;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing.Mobile
{
    public class BarcodeWriter : BarcodeWriter<WriteableBitmap>
    {
        public BarcodeWriter() { Renderer = new WriteableBitmapRenderer(); }
    }

    public class WriteableBitmapRenderer : IBarcodeRenderer<WriteableBitmap>
    {
        public WriteableBitmap Render(BitMatrix matrix, BarcodeFormat format, string content) => Render(matrix, format, content, null);

        public WriteableBitmap Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            int width = matrix.Width, height = matrix.Height;
            var pixels = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    // Set modules are black and unset ones white, fixed in this stub, whereas
                    // ZXing.Net's WriteableBitmapRenderer takes these colors from its Foreground
                    // and Background properties.
                    byte v = matrix[x, y] ? (byte)0 : (byte)255;
                    int i = (y * width + x) * 4;
                    pixels[i] = pixels[i + 1] = pixels[i + 2] = v;
                    pixels[i + 3] = 255;
                }
            var bitmap = new WriteableBitmap(width, height);
            using (Stream stream = bitmap.PixelBuffer.AsStream())
                stream.Write(pixels, 0, pixels.Length);
            bitmap.Invalidate();
            return bitmap;
        }
    }
}
