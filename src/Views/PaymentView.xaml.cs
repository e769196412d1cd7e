/*
 * Payment control that applies the user localization when it loads.
 */
using System.Windows.Controls;

namespace RestaurantPOS.Views;

public partial class PaymentView : UserControl
{
    public PaymentView()
    {
        InitializeComponent();
        Loaded += (_, _) => RestaurantPOS.Services.LocalizationService.ApplyUser(this);
    }
}
