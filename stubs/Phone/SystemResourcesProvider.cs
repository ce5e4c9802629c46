// Stand-in phone: the platform's own styles and resources; this phone has none.
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SmartSensor.Phone
{
    public class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }
}
