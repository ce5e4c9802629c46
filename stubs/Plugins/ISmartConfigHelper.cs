// Stand-in for the smart-config library's entry point (EspTouchMultiPlatformLIbrary): the
// platform implements it.
namespace EspTouchMultiPlatformLIbrary
{
    public interface ISmartConfigHelper
    {
        ISmartConfigTask CreatePlatformTask();
    }
}
