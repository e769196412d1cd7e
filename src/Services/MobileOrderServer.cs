using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace RestaurantPOS.Services;

// Stands in for the mobile-order server (staff phones ordering over the LAN on port 8787), which this program does not
// contain: nothing starts it, so it reports that it is not running. The LAN address is this machine's own, taken from
// an adapter with a gateway first (virtual adapters have none).
public static class MobileOrderServer
{
    /// <summary>
    /// Always false: nothing in this program starts the server, so callers see it as not running.
    /// </summary>
    public static bool IsRunning => false;

    public static string LastStartError => "이 프로그램에는 모바일 주문 서버가 없어 시작되지 않았습니다.";

    public static string CurrentLanIp =>
        NetworkInterface.GetAllNetworkInterfaces()
            .Where(x => x.OperationalStatus == OperationalStatus.Up && x.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .Select(x => x.GetIPProperties())
            .OrderByDescending(x => x.GatewayAddresses.Count > 0)
            .SelectMany(x => x.UnicastAddresses)
            .Select(x => x.Address)
            .FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(x))?
            .ToString() ?? "localhost";
}
