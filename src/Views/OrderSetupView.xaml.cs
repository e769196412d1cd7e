/*
 * Order-setup control that applies the user localization once it has loaded.
 */
using System.Windows.Controls;

namespace RestaurantPOS.Views;

public partial class OrderSetupView : UserControl
{
    public OrderSetupView()
    {
        InitializeComponent();
        Loaded += (_, _) => RestaurantPOS.Services.LocalizationService.ApplyUser(this);
    }
}
