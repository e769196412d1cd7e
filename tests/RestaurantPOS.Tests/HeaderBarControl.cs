namespace RestaurantPOS;

// The POS names the logged-in user through the WPF HeaderBarControl, which cannot load here: this holds only that name.
public static class HeaderBarControl
{
    /// <summary>
    /// Tests set this before actions that record who did them, such as a payment.
    /// </summary>
    public static string CurrentUser { get; set; } = "";
}
