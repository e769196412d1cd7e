/*
 * Supplies a text brush for data binding. It is black when the saved TextColor setting is exactly
 * "Black" and white for any other value.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace RestaurantPOS
{
    public class ColorManager : INotifyPropertyChanged
    {
        public SolidColorBrush TextColor
        {
            get { return Properties.Settings.Default.TextColor == "Black" ? Brushes.Black : Brushes.White; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling member's name when no name is passed.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
