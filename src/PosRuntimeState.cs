using RestaurantPOS.ViewModels;

namespace RestaurantPOS;

public static class PosRuntimeState
{
    /// <summary>
    /// Shared slot for the main view model; it stays null until something assigns it.
    /// </summary>
    public static MainViewModel? MainViewModel { get; set; }
}
