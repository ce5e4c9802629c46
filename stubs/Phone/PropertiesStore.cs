// Stand-in phone: keeps Application.Properties in a file under SMARTSENSOR_HOME, as a phone
// keeps them across restarts.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Settings;
using Xamarin.Forms.Internals;

namespace SmartSensor.Phone
{
    public class PropertiesStore : IDeserializer
    {
        private static string FilePath => Path.Combine(PhoneHome.Folder, "properties.json");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            // Numbers read back as long or double and objects as JObject, whereas Xamarin's own
            // store gives back each saved type.
            IDictionary<string, object> properties = File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                : new Dictionary<string, object>();
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(properties));
            return Task.CompletedTask;
        }
    }
}
