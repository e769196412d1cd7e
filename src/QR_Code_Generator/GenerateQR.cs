/*
 * Turns text into a QR code image for WPF. QRCoder encodes the text at error-correction level Q
 * and draws it as a System.Drawing bitmap, which passes through PNG in memory into a frozen
 * BitmapImage.
 */
using QRCoder;
using System.Drawing;
using System.Windows.Media.Imaging;

namespace RestaurantPOS
{
    class GenerateQR
    {
        /// <summary>
        /// Each module is drawn pixelsPerModule pixels wide, so the default 20 makes a 21-module
        /// code 420 pixels across before any quiet zone.
        /// </summary>
        public static BitmapImage Generate(string text, int pixelsPerModule = 20)
        {
            using (QRCodeGenerator qrGenerator = new QRCodeGenerator())
            {
                using (QRCodeData qrCodeData = qrGenerator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q))
                {
                    using (var qrCode = new QRCode(qrCodeData))
                    {
                        using (Bitmap qrBitmap = qrCode.GetGraphic(pixelsPerModule))
                        {
                            return ConvertBitmapToBitmapImage(qrBitmap);
                        }
                    }
                }
            }
        }
        private static BitmapImage ConvertBitmapToBitmapImage(Bitmap bitmap)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                // Save leaves the position at the end of the PNG data, so it must be rewound
                // before decoding.
                ms.Position = 0;

                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = ms;
                // OnLoad decodes during EndInit, so the stream can be disposed on return. Freeze
                // then lets the image be used from other threads.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                bitmapImage.Freeze();

                return bitmapImage;
            }
        }
    }
}
