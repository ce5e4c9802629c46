// Stand-in for the smart-config library's result: whether a device joined, and its address.
namespace EspTouchMultiPlatformLIbrary
{
    public interface ISmartConfigResult
    {
        bool isSuc();

        string getInetAddress();
    }
}
