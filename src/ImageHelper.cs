/*
 * Loads the restaurant logo stored as a blob in the Settings table and turns it into a frozen WPF
 * BitmapImage. It returns null when there is no logo, when the bytes cannot be decoded, or after a
 * database error. Only database errors are shown to the user, through a message box.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace RestaurantPOS
{
    class ImageHelper
    {
        public static BitmapImage GetLogoFromDatabase(int id = 1)
        {
            try
            {
                string databasePath = MainWindow.DatabaseFile;
                string connectionString = $"Data Source={databasePath};Version=3";

                // جلب البيانات الخام من القاعدة
                byte[] logoData = null;
                using (var connection = new SQLiteConnection(connectionString))
                {
                    connection.Open();
                    using (var cmd = new SQLiteCommand("SELECT Logo FROM Settings WHERE Id = @id", connection))
                    {
                        cmd.Parameters.AddWithValue("@id", id);
                        var result = cmd.ExecuteScalar();
                        // A NULL column comes back as DBNull, and a missing row comes back as
                        // null. Both leave logoData null.
                        if (result != null && result != DBNull.Value)
                        {
                            logoData = (byte[])result;
                        }
                    }
                }

                if (logoData == null || logoData.Length == 0)
                {
                    return null;
                }

                // تحويل الصورة الخام إلى BitmapImage بشكل آمن
                try
                {
                    BitmapImage image = new BitmapImage();
                    using (var stream = new MemoryStream(logoData))
                    {
                        image.BeginInit();
                        // With OnLoad the bitmap decodes every byte during EndInit, which is why
                        // the MemoryStream can be disposed as soon as the using block ends.
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.StreamSource = stream;
                        image.EndInit();
                    }

                    // حررها للـ UI Thread
                    image.Freeze();
                    return image;
                }
                catch
                {
                    // الصورة تالفة أو مش مدعومة
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Errors from opening or reading the database reach this handler. The user sees
                // the message and the caller gets null, just as it does when no logo is stored.
                POSMessageBoxOK.Show(ex.Message);
                return null;
            }
        }
    }
}
