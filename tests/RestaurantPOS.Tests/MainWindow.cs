namespace RestaurantPOS;

// The POS files read their database path from the WPF MainWindow, which cannot load here: this holds only that path.
public static class MainWindow
{
    public static string DatabaseFile = "";
}
