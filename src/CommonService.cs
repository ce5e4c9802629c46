/*
 * Talks to the server over HTTP. CreateApiException turns a refused response into an ApiException
 * with readable messages. GetWithLoginAsync sends a GET with the user name and password kept in
 * the application's properties. It then maps the status to the body or to a marker string, so
 * callers must compare the result with those markers before parsing it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SmartSensor
{
    public class CommonService
    {
        /// <summary>
        /// Gathers the errors of a refused request: every ModelState message, else the Message,
        /// else the status.
        /// </summary>
        public static ApiException CreateApiException(HttpResponseMessage response)
        {
            List<string> errors = new List<string>();
            string body = response.Content.ReadAsStringAsync().Result;
            try
            {
                // A body that is not JSON, such as an empty body or an HTML error page, makes
                // Parse throw a JsonReaderException, which derives from JsonException. It is
                // caught below, and the status line is used instead.
                JObject json = JObject.Parse(body);
                if (json["ModelState"] is JObject modelState)
                {
                    foreach (JProperty field in modelState.Properties())
                    {
                        // For example, {"ModelState":{"Email":["Taken","Too long"]}} adds both
                        // messages, while a field whose value is a single string adds that string
                        // as is.
                        if (field.Value.Type == JTokenType.Array)
                        {
                            errors.AddRange(field.Value.Values<string>());
                        }
                        else
                        {
                            errors.Add(field.Value.ToString());
                        }
                    }
                }
                if (errors.Count == 0 && json["Message"] != null)
                {
                    errors.Add(json["Message"].ToString());
                }
            }
            catch (JsonException)
            {
            }
            if (errors.Count == 0)
            {
                // For example, a 500 response whose body holds no usable message gives "500
                // Internal Server Error".
                errors.Add((int)response.StatusCode + " " + response.ReasonPhrase);
            }
            return new ApiException(errors);
        }

        /// <summary>
        /// GET with the saved login: the body on 200 OK, else "Unauthorized" or "GeneralError",
        /// as SensorService does.
        /// </summary>
        public async Task<string> GetWithLoginAsync(string url)
        {
            // If the keys are missing, these stay empty, so a request with no saved login still
            // carries a Basic header built from two empty strings.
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
                // A network failure is not turned into a marker here: GetAsync throws
                // HttpRequestException, and it reaches the caller.
                var response = await client.GetAsync(url);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return await response.Content.ReadAsStringAsync();
                }
                // Any status other than 200 and 401, including other 2xx codes such as 201 or 204,
                // gives "GeneralError".
                return response.StatusCode == System.Net.HttpStatusCode.Unauthorized ? "Unauthorized" : "GeneralError";
            }
        }
    }
}
