// Stand-in for the popup plugin's navigation extensions (Rg.Plugins.Popup.Extensions): the
// namespace DeviceConfigStepQRScan imports; the app calls none of its methods.
namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
    }
}
