/*
 * Sends authenticated JSON requests to a remote server about sensor devices and returns either the
 * response body or a fixed status string. Each public method follows the same path: it reads the
 * user name and password from the Xamarin.Forms application property store, builds a fresh
 * HttpClient with a Basic Authorization header and a JSON Accept header, sends one GET or one POST
 * to an address held in ServerDetail, and turns the status code into a string. The POST methods
 * use Newtonsoft.Json to serialize a model as the request body. The methods share no state apart
 * from those stored properties, so they can run in any order, but the credentials must be stored
 * first for the header to carry them.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;
using Plugin.Settings;
using SmartSensor.Models;

namespace SmartSensor
{
    /// <summary>
    /// Holds no instance fields, so one instance can serve any number of callers; each call creates
    /// its own HttpClient and disposes of it.
    /// </summary>
    public class SensorService
    {
        static ISettings Settings => CrossSettings.Current;
        /// <summary>
        /// Sends a GET with no query or body. It returns the raw body on status 200, "Unauthorized"
        /// on 401, and "GeneralError" on any other status, including other 2xx codes such as 204.
        /// Callers must compare the result against these two literals to tell a failure from data.
        /// </summary>
        public async Task<string> GetLatestValueFromServerAsync()
        {
            // Exceptions from the property lookups, the network call or reading the body are not
            // turned into a string. The catch rethrows them, so a dropped connection reaches the
            // caller as an HttpRequestException rather than as "GeneralError".
            try
            {
                // Every status branch below assigns this, so the empty starting value is never
                // what gets returned.
                string returnValue = "";
                string userid = "";
                string password = "";

                // A missing key leaves the empty default, and the request still goes out. A key
                // that is present with a null value makes ToString throw a NullReferenceException.
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("UserName"))
                {
                    userid = Xamarin.Forms.Application.Current.Properties["UserName"].ToString();
                }
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Password"))
                {
                    password = Xamarin.Forms.Application.Current.Properties["Password"].ToString();
                }

                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    // The header value is the Base64 of the UTF-8 bytes of the two stored values
                    // joined by a colon. With neither key stored, this is the Base64 of ":" alone,
                    // which is "Og==".
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(password + ":" + userid)));
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The address is used exactly as ServerDetail holds it. A relative address
                    // would throw here, because the new client has no BaseAddress.
                    var response = await client.GetAsync(ServerDetail.Path_GetLatestValue);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // The body is read as text and not parsed, so JSON reaches the caller
                        // unchanged as a string.
                        returnValue = await response.Content.ReadAsStringAsync();
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        returnValue = "Unauthorized";
                    }
                    else
                    {
                        returnValue = "GeneralError";
                    }
                }
                return returnValue;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Links a device to the current user by POSTing a UserDeviceMappingModel whose EqpId is
        /// deviceId; its other members keep their defaults. It returns the body on 200 and
        /// "Failure" on any other status, so unlike the GET methods it does not report a 401
        /// separately.
        /// </summary>
        public async Task<string> AddDeviceToUser(string deviceId)
        {
             try
            {
                string returnValue = "";
                string userid = "";
                string password = "";

                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("UserName"))
                {
                    userid = Xamarin.Forms.Application.Current.Properties["UserName"].ToString();
                }
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Password"))
                {
                    password = Xamarin.Forms.Application.Current.Properties["Password"].ToString();
                }
 
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(password + ":" + userid)));
                    UserDeviceMappingModel userDeviceMappingModel = new UserDeviceMappingModel();
                    // The deviceId is sent untrimmed here, unlike in UpdateDeviceNameForUser, so
                    // leading or trailing spaces reach the server.
                    userDeviceMappingModel.EqpId = deviceId;
                    string strData = JsonConvert.SerializeObject(userDeviceMappingModel);

                    // Passing UTF8 and "application/json" to StringContent makes the Content-Type
                    // application/json with charset utf-8.
                    var response = await client.PostAsync(ServerDetail.Path_AddDeviceToUser, new StringContent(strData, Encoding.UTF8, "application/json"));
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        returnValue = await response.Content.ReadAsStringAsync();
                    }
                    else
                    {
                        // Covers every status other than 200, including 401 and 5xx. The actual
                        // code is dropped, so callers cannot tell these cases apart.
                        returnValue = "Failure";
                    }


                }
                return returnValue;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Builds the same request as AddDeviceToUser but sends it to the remove address. The body
        /// carries only deviceId in EqpId, and the result is the body on 200 or "Failure"
        /// otherwise.
        /// </summary>
        public async Task<string> RemoveDeviceFromUser(string deviceId)
        {
            try
            {
                string returnValue = "";
                string userid = "";
                string password = "";

                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("UserName"))
                {
                    userid = Xamarin.Forms.Application.Current.Properties["UserName"].ToString();
                }
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Password"))
                {
                    password = Xamarin.Forms.Application.Current.Properties["Password"].ToString();
                }

                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(password + ":" + userid)));
                    UserDeviceMappingModel userDeviceMappingModel = new UserDeviceMappingModel();
                    userDeviceMappingModel.EqpId = deviceId;
                    string strData = JsonConvert.SerializeObject(userDeviceMappingModel);

                    var response = await client.PostAsync(ServerDetail.Path_RemoveDeviceFromUser, new StringContent(strData, Encoding.UTF8, "application/json"));
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        returnValue = await response.Content.ReadAsStringAsync();
                    }
                    else
                    {
                        returnValue = "Failure";
                    }


                }
                return returnValue;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Renames a device. Both arguments are trimmed into a DeviceNameChangeModel before
        /// serializing, so " Kitchen " is sent as "Kitchen". A null deviceId or deviceName throws a
        /// NullReferenceException at Trim, which the catch rethrows before any request is made.
        /// </summary>
        public async Task<string> UpdateDeviceNameForUser(string deviceId,string deviceName)
        {
            try
            {
                string returnValue = "";
                string userid = "";
                string password = "";

                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("UserName"))
                {
                    userid = Xamarin.Forms.Application.Current.Properties["UserName"].ToString();
                }
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Password"))
                {
                    password = Xamarin.Forms.Application.Current.Properties["Password"].ToString();
                }

                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(password + ":" + userid)));
                    DeviceNameChangeModel deviceNameChangeModel = new DeviceNameChangeModel();
                    deviceNameChangeModel.EqpId = deviceId.Trim();
                    deviceNameChangeModel.DeviceName = deviceName.Trim();
                    string strData = JsonConvert.SerializeObject(deviceNameChangeModel);

                    var response = await client.PostAsync(ServerDetail.Path_UpdateDeviceNameForUser, new StringContent(strData, Encoding.UTF8, "application/json"));
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        returnValue = await response.Content.ReadAsStringAsync();
                    }
                    else
                    {
                        returnValue = "Failure";
                    }


                }
                return returnValue;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Sends the same EqpId body as AddDeviceToUser to the configuration-check address. On 200
        /// it passes the server's body back unchanged for the caller to interpret; any other status
        /// gives "Failure".
        /// </summary>
        public async Task<string> CheckDeviceForConfig(string deviceId)
        {
            try
            {
                string returnValue = "";
                string userid = "";
                string password = "";

                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("UserName"))
                {
                    userid = Xamarin.Forms.Application.Current.Properties["UserName"].ToString();
                }
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Password"))
                {
                    password = Xamarin.Forms.Application.Current.Properties["Password"].ToString();
                }

                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(password + ":" + userid)));
                    UserDeviceMappingModel userDeviceMappingModel = new UserDeviceMappingModel();
                    userDeviceMappingModel.EqpId = deviceId;
                    string strData = JsonConvert.SerializeObject(userDeviceMappingModel);

                    var response = await client.PostAsync(ServerDetail.Path_CheckDeviceForConfig, new StringContent(strData, Encoding.UTF8, "application/json"));
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        returnValue = await response.Content.ReadAsStringAsync();
                    }
                    else
                    {
                        returnValue = "Failure";
                    }


                }
                return returnValue;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Serializes the caller's model whole, without trimming or checks, so every member the
        /// serializer picks up goes into the JSON body as the caller set it. A null model
        /// serializes to the JSON literal null and is still posted.
        /// </summary>
        public async Task<string> UpdateDeviceInputsNameForUser(DeviceInputsModel deviceInputsModel)
        {
            try
            {
                string returnValue = "";
                string userid = "";
                string password = "";

                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("UserName"))
                {
                    userid = Xamarin.Forms.Application.Current.Properties["UserName"].ToString();
                }
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Password"))
                {
                    password = Xamarin.Forms.Application.Current.Properties["Password"].ToString();
                }

                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(password + ":" + userid)));
             
                    string strData = JsonConvert.SerializeObject(deviceInputsModel);

                    var response = await client.PostAsync(ServerDetail.Path_UpdateDeviceInputsNameForUser, new StringContent(strData, Encoding.UTF8, "application/json"));
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        returnValue = await response.Content.ReadAsStringAsync();
                    }
                    else
                    {
                        returnValue = "Failure";
                    }


                }
                return returnValue;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Works like GetLatestValueFromServerAsync and has the same three outcomes, but adds a
        /// query parameter that filters the list.
        /// </summary>
        public async Task<string> GetDosAndDontsList(string gasOrFireType)
        {
            try
            {
                string returnValue = "";
                string userid = "";
                string password = "";

                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("UserName"))
                {
                    userid = Xamarin.Forms.Application.Current.Properties["UserName"].ToString();
                }
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Password"))
                {
                    password = Xamarin.Forms.Application.Current.Properties["Password"].ToString();
                }

                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(password + ":" + userid)));
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The argument is appended as given, so "Gas" gives "?gasOrFireType=Gas". A
                    // null argument gives "?gasOrFireType=" with an empty value, because string
                    // concatenation treats null as empty.
                    var response = await client.GetAsync(ServerDetail.Path_GetDoAndDontsList + "?gasOrFireType=" + gasOrFireType);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        returnValue = await response.Content.ReadAsStringAsync();
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        returnValue = "Unauthorized";
                    }
                    else
                    {
                        // As in GetLatestValueFromServerAsync, every status other than 200 and 401
                        // ends up here, including other 2xx codes.
                        returnValue = "GeneralError";
                    }
                }
                return returnValue;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }


}
