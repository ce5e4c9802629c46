using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Plugin.Badge;
using Plugin.FirebasePushNotification;
using Plugin.Settings;
using Rg.Plugins.Popup.Services;
using SmartSensor.Server;
using Xunit;
using ZXing;
using ZXing.QrCode;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartSensor.Tests
{
    /// <summary>
    /// The server stand-in on a free loopback port and the app in the phone stand-in, with a
    /// home folder of their own; a test acts on the phone's screen as a user does.
    /// </summary>
    public sealed class PhoneSession : IDisposable
    {
        public const string User = "ann@example.com";
        public const string Password = "secret1";

        private readonly WebApplication server;
        private readonly string home = Directory.CreateTempSubdirectory("smartsensor").FullName;
        private Phone.Phone phone;

        public PhoneSession()
        {
            server = ServerApp.Create(new[] { "--urls", "http://127.0.0.1:0" });
            server.Use(async (context, next) =>
            {
                Requests.Enqueue(context.Request.Path);
                await next();
            });
            server.StartAsync().Wait();
            Cloud = server.Services.GetRequiredService<SensorCloud>();
            Environment.SetEnvironmentVariable("SMARTSENSOR_HOME", home);
            Environment.SetEnvironmentVariable("SMARTSENSOR_SERVER", server.Urls.First() + "/");
            Environment.SetEnvironmentVariable("SMARTSENSOR_CAMERA", null);
            Environment.SetEnvironmentVariable("SMARTSENSOR_WIFI_SSID", "HomeNet");
            Environment.SetEnvironmentVariable("SMARTSENSOR_WIFI_BSSID", "02:00:00:00:00:01");
            Environment.SetEnvironmentVariable("SMARTSENSOR_WIFI_PASSWORD", "wifi-pass");
            CrossFirebasePushNotification.Current.UnsubscribeAll();
            CrossBadge.Current.ClearBadge();
            PopupNavigation.Instance.PopAllAsync();
            ServerDetail.ScannedQRCodeResult = "";
        }

        public SensorCloud Cloud { get; }

        /// <summary>
        /// The path of each request the server has had, in order.
        /// </summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        public Phone.HeadlessPlatform Platform => phone.Platform;

        public string Screen => Invoke(() => phone.Screen.Render());

        /// <summary>
        /// Signs the user up with the given devices mapped.
        /// </summary>
        public PhoneSession SignedUp(params string[] devices)
        {
            Cloud.Register(new ApiRequest { Email = User, Password = Password, ConfirmPassword = Password });
            foreach (string device in devices)
            {
                Assert.Equal("MapSuccess", Cloud.MapDevice(User, device, false));
            }
            return this;
        }

        /// <summary>
        /// Signs the user up with the given devices mapped, and keeps the login as the app does.
        /// </summary>
        public PhoneSession LoggedIn(params string[] devices)
        {
            return SignedUp(devices).SaveLogin(User, Password);
        }

        public PhoneSession SaveLogin(string user, string password)
        {
            File.WriteAllText(Path.Combine(home, "properties.json"), $"{{\"UserName\":\"{user}\",\"Password\":\"{password}\"}}");
            return this;
        }

        /// <summary>
        /// Opens the app, as after a restart when it was open before.
        /// </summary>
        public PhoneSession Start()
        {
            phone?.Dispose();
            phone = new Phone.Phone();
            new Thread(phone.Platform.Run) { IsBackground = true }.Start();
            phone.Start();
            return this;
        }

        public T Invoke<T>(Func<T> func)
        {
            TaskCompletionSource<T> done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            phone.Platform.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(20)), "The main thread did not answer.");
            return done.Task.Result;
        }

        /// <summary>
        /// Waits until the screen shows every text given, and returns it.
        /// </summary>
        public string WaitFor(params string[] texts)
        {
            string screen = "";
            WaitUntil(() => texts.All((screen = Screen).Contains), () => $"The screen never showed {string.Join(", ", texts)}:\n{screen}");
            return screen;
        }

        public void WaitUntil(Func<bool> condition, Func<string> failure = null)
        {
            for (DateTime end = DateTime.UtcNow.AddSeconds(20); !condition(); Thread.Sleep(50))
            {
                if (DateTime.UtcNow > end)
                {
                    throw new Xunit.Sdk.XunitException(failure?.Invoke() ?? "Waited in vain:\n" + Screen);
                }
            }
        }

        /// <summary>
        /// Moves the timers' clock on a step at a time until the condition holds, looking before
        /// each step.
        /// </summary>
        public void SkipTimeUntil(TimeSpan step, Func<bool> condition)
        {
            WaitUntil(() =>
            {
                if (condition())
                {
                    return true;
                }
                Platform.SkipTime(step);
                return false;
            });
        }

        public void Do(string command)
        {
            Assert.Null(Invoke(() => phone.Screen.Execute(command)));
        }

        /// <summary>
        /// Waits for what shows the last text and taps it, each text looked for below the one
        /// before it; a text with no number of its own is tapped through the element around it.
        /// </summary>
        public void Tap(params string[] texts)
        {
            WaitUntil(() => Invoke(() =>
            {
                string command = NumberOf(phone.Screen.Render().Split('\n'), texts);
                return command != null && phone.Screen.Execute(command) == null;
            }));
        }

        private static string NumberOf(string[] lines, string[] texts)
        {
            int at = -1;
            foreach (string text in texts)
            {
                at = Array.FindIndex(lines, at + 1, l => l.Contains(text));
                if (at < 0)
                {
                    return null;
                }
            }
            string before = lines[at].Substring(0, lines[at].IndexOf(texts.Last()) + texts.Last().Length);
            MatchCollection own = Regex.Matches(before, @"\[(\d+)\]");
            if (own.Count > 0)
            {
                return "tap " + own[own.Count - 1].Groups[1].Value;
            }
            int indent = before.Length - before.TrimStart().Length;
            for (int i = at - 1; i >= 0; i--)
            {
                Match numbered = Regex.Match(lines[i], @"^(\s*)\[(\d+)\]");
                if (numbered.Success && numbered.Groups[1].Length < indent)
                {
                    return "tap " + numbered.Groups[2].Value;
                }
            }
            return null;
        }

        public void Type(string placeholder, string text)
        {
            string line = WaitFor($"text field ({placeholder})").Split('\n').First(l => l.Contains($"text field ({placeholder})"));
            Do($"type {Regex.Match(line, @"\[(\d+)\]").Groups[1].Value} {text}");
        }

        /// <summary>
        /// Waits for an alert showing the texts, and answers it.
        /// </summary>
        public void Answer(string button, params string[] texts)
        {
            WaitFor(texts.Append("answer:").ToArray());
            Do("answer " + button);
        }

        /// <summary>
        /// Points the app at a loopback port that takes connections and never answers.
        /// </summary>
        public TcpListener Unanswered()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            ServerDetail.BaseUrl = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            return listener;
        }

        /// <summary>
        /// Stops the listener, which fails the requests still waiting on it, and points the app
        /// back at the server.
        /// </summary>
        public void Answered(TcpListener listener)
        {
            listener.Stop();
            ServerDetail.BaseUrl = server.Urls.First() + "/";
        }

        public string Setting(string key)
        {
            return CrossSettings.Current.GetValueOrDefault(key, null);
        }

        /// <summary>
        /// Opens the scanner from the device list with a QR code in front of the camera.
        /// </summary>
        public void Scan(string code)
        {
            var matrix = new QRCodeWriter().encode(code, BarcodeFormat.QR_CODE, 120, 120);
            MemoryStream picture = new MemoryStream();
            picture.Write(Encoding.ASCII.GetBytes($"P5\n{matrix.Width} {matrix.Height}\n255\n"));
            for (int y = 0; y < matrix.Height; y++)
            {
                for (int x = 0; x < matrix.Width; x++)
                {
                    picture.WriteByte(matrix[x, y] ? (byte)0 : (byte)255);
                }
            }
            string path = Path.Combine(home, "camera.pgm");
            File.WriteAllBytes(path, picture.ToArray());
            Environment.SetEnvironmentVariable("SMARTSENSOR_CAMERA", path);
            Tap("ic_fab.png");
            Tap("button SCAN");
        }

        public void Dispose()
        {
            phone?.Dispose();
            server.DisposeAsync().AsTask().Wait();
            Directory.Delete(home, true);
        }
    }
}
