/*
 * Drives the phone app through a PhoneSession and its Cloud to check how readings and alerts are
 * coloured, how badge counts are capped, stored and cleared, how scanned codes and server replies
 * are reported, and how sign-up, Wi-Fi setup and a refused saved login behave. Most tests seed the
 * Cloud's devices, alerts or users and the "Badges" setting before Start, then read the rendered
 * screen text. Screen lines take the form "value (colour)", so the colour rule can be checked as
 * plain text.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Plugin.Badge;
using Plugin.Settings;
using SmartSensor.Server;
using Xamarin.Forms;
using Xunit;
using static SmartSensor.Tests.PhoneSession;

namespace SmartSensor.Tests
{
    /// <summary>
    /// The rules and error paths the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// The lines of the list row that shows the id, trimmed.
        /// </summary>
        private static string[] Row(string screen, string id)
        {
            // Splitting on "] row " cuts the screen into list rows, and First picks the first row
            // that contains the id as a substring. First throws if no row matches, so a missing
            // device fails the test here. The lines are trimmed so that assertions can compare
            // whole lines exactly.
            return screen.Split("] row ").First(r => r.Contains(id)).Split('\n').Select(l => l.Trim()).ToArray();
        }

        private static void AddDevice(PhoneSession session, string id, string value)
        {
            session.Cloud.Devices.Add(new SmartSensor.Server.Device { EqpId = id, Value = value, DeviceStatus = "Online", Online = true });
            // Mapping the device to User makes it part of that account's device list on the
            // screen.
            session.Cloud.MapDevice(User, id, false);
        }

        [Fact]
        public void DeviceListColoursReadingsByTypeAndCapsBadgeCounts()
        {
            using PhoneSession session = new PhoneSession().LoggedIn();
            // Each tuple is an id, a value and the colour expected for it. The numeric readings
            // 120, 50 and 99 on the same prefix span red and orange, and the other prefixes check
            // text values.
            var cases = new[]
            {
                ("TSCG230-0101", "120", "red"), ("TSGC230-0102", "50", "orange"), ("TSCG230-0103", "99", "orange"),
                ("TSCG230-0104", "Fire", "red"), ("TSCG230-0105", "10%", "red"), ("TSCG230-0106", "System Healthy", "green"),
                ("TSFC122-0107", "Fire", "red"), ("TSCF244-0108", "System Healthy", "green"), ("TSFC242-0109", "Fault", "orange"),
                ("TRUEX-0110", "System Healthy", "green"), ("TRUEX-0111", "System in Alarm", "red"), ("TRUEX-0112", "Power Fail", "orange")
            };
            foreach (var (id, value, colour) in cases)
            {
                AddDevice(session, id, value);
            }
            // The counts are stored before Start. The 5 must show as is and the 1000 must show as
            // 999. The 0 must add no count line, and the non-numeric "many" must show neither
            // itself nor 0.
            CrossSettings.Current.AddOrUpdateValue("Badges", "{\"list\":[{\"Key\":\"TSCG230-0101\",\"Value\":\"5\"},{\"Key\":\"TSGC230-0102\",\"Value\":\"1000\"},"
                + "{\"Key\":\"TSCG230-0103\",\"Value\":\"0\"},{\"Key\":\"TSCG230-0104\",\"Value\":\"many\"}]}");
            // The test waits for the last id so that every row has been drawn before any row is
            // read.
            string screen = session.Start().WaitFor("TRUEX-0112");

            foreach (var (id, value, colour) in cases)
            {
                Assert.Contains($"{value} ({colour})", Row(screen, id));
            }
            Assert.Contains("5", Row(screen, "TSCG230-0101"));
            Assert.Contains("999", Row(screen, "TSGC230-0102"));
            // The predicate form checks every line of the row, so passing means no line is exactly
            // "0".
            Assert.DoesNotContain(Row(screen, "TSCG230-0103"), l => l == "0");
            Assert.DoesNotContain(Row(screen, "TSCG230-0104"), l => l == "many" || l == "0");
        }

        [Fact]
        public void AlertsColourValuesByTypeAndOneDevicesAlertsResetOnlyItsCount()
        {
            using PhoneSession session = new PhoneSession().LoggedIn("TSCG230-0001", "TSFC122-0002", "TRUEX-0003");
            var cases = new[]
            {
                ("TSCG230-0001", "120", "red"), ("TSCG230-0001", "7.5%", "orange"), ("TSCG230-0001", "Low Battery", "orange"),
                ("TSFC122-0002", "Fault", "orange"), ("TRUEX-0003", "Input2 Restored", "green"), ("TRUEX-0003", "Input2 Alarm", "red")
            };
            // The index i becomes the minute, giving the alerts distinct time stamps from 12:00 to
            // 12:05 in case order.
            session.Cloud.Alerts.AddRange(cases.Select((c, i) => new Alert { DeviceNumber = c.Item1, AlarmValue = c.Item2, CurrentTimeStamp = new DateTime(2026, 12, 10, 12, i, 0) }));
            // The seeded counts total 3 + 2 + 4 = 9.
            CrossSettings.Current.AddOrUpdateValue("Badges", "{\"list\":[{\"Key\":\"TSCG230-0001\",\"Value\":\"3\"},{\"Key\":\"TSFC122-0002\",\"Value\":\"2\"},{\"Key\":\"TRUEX-0003\",\"Value\":\"4\"}]}");
            session.Start();

            // Opening one device's alerts clears only that device's count, so the app badge drops
            // from 9 to 9 − 2 = 7. The stored entry for that device becomes "0" while the other
            // entries keep their values.
            session.Tap("TSFC122-0002", "ic_notifications.png");
            session.WaitFor("Fire Sensor Alert Messages", "Fault (orange)");
            session.WaitUntil(() => CrossBadge.Current.Number == 7);
            Assert.Contains("{\"Key\":\"TSFC122-0002\",\"Value\":\"0\"}", session.Setting("Badges"));
            session.Do("back");

            session.Tap("] Alerts");
            string screen = session.WaitFor("All Alert Messages", "Input2 Alarm");
            foreach (var (id, value, colour) in cases)
            {
                // The rows are found by value instead of id, because several alerts share one
                // device id.
                Assert.Contains($"{value} ({colour})", Row(screen, value));
            }
            // A green System Healthy row is also expected, although it is not among the seeded
            // cases.
            Assert.Contains("System Healthy (green)", Row(screen, "System Healthy"));
        }

        [Fact]
        public void ScannedCodeMustHaveTwoPartsAndEachServerAnswerIsShown()
        {
            using PhoneSession session = new PhoneSession().LoggedIn("TSCG230-0001");
            // A second account owns TSFC122-0002. Scanning that device must fail, and its owner
            // must stay unchanged, as checked at the end.
            session.Cloud.Register(new ApiRequest { Email = "bob@example.com", Password = "secret2", ConfirmPassword = "secret2" });
            session.Cloud.MapDevice("bob@example.com", "TSFC122-0002", false);
            session.Start();
            // A code with no comma or with two commas is refused with the same message. A device
            // the user already has, a device another account owns and an unknown type prefix each
            // produce their own server message.
            var cases = new[]
            {
                ("TSCG230-0001", "Incorrect equipment number. Please try again."),
                ("TSCG230-0001,K,X", "Incorrect equipment number. Please try again."),
                ("TSCG230-0001,K", "Device already assigned to user."),
                ("TSFC122-0002,K", "Error occurred while adding device to user. Please try again."),
                ("TSXX000-0009,K", "Error occurred while checking device configuration. Please try again.")
            };
            foreach (var (code, message) in cases)
            {
                session.Scan(code);
                session.Answer("OK", message);
                // Going back and waiting for the device list means each scan starts from the same
                // screen.
                session.Do("back");
                session.WaitFor("My Devices *");
            }
            Assert.Equal("bob@example.com", session.Cloud.Devices.First(d => d.EqpId == "TSFC122-0002").Owner);
        }

        [Fact]
        public void DosAndDontsAskForTheTypeThatTheCodeNames()
        {
            using PhoneSession session = new PhoneSession().LoggedIn().Start();
            session.WaitFor("My Devices *");
            var cases = new[]
            {
                ("TSGC230", "Open doors and windows."), ("TSCF244", "Raise the alarm and leave the building at once."),
                ("TRUEX", "Keep the extender within range of the Wi-Fi router."), ("OTHER", "Open doors and windows.")
            };
            foreach (var (type, advice) in cases)
            {
                // The page is pushed directly with each type code. The unknown "OTHER" gets the
                // same advice as TSGC230.
                session.Invoke(() => Application.Current.MainPage.Navigation.PushAsync(new DeviceDosAndDontsPage(type)));
                session.WaitFor("Dos:", advice);
                session.Do("back");
                session.WaitFor("My Devices *");
            }
        }

        [Fact]
        public void ApiExceptionGathersModelStateElseMessageElseStatus()
        {
            // The helper builds a 400 response around the given body and returns the errors
            // gathered from it.
            Func<string, object> errors = body => CommonService.CreateApiException(new HttpResponseMessage(HttpStatusCode.BadRequest) { Content = new StringContent(body) }).Errors;

            // The ModelState lists are joined in key order, including the empty key, and the
            // Message is ignored when ModelState is present.
            Assert.Equal(new[] { "a", "b", "c" }, errors("{\"Message\":\"m\",\"ModelState\":{\"\":[\"a\",\"b\"],\"model.Email\":[\"c\"]}}"));
            Assert.Equal(new[] { "m" }, errors("{\"Message\":\"m\"}"));
            // A body that is not JSON falls back to the status code and its reason phrase.
            Assert.Equal(new[] { "400 Bad Request" }, errors("<html>refused</html>"));
        }

        [Fact]
        public void SignUpRefusesIncompleteFormsAndListsTheServersErrors()
        {
            using PhoneSession session = new PhoneSession().Start();
            // The local checks fire one at a time: username, password, matching confirmation, then
            // terms. Each check is dismissed with CANCEL before the form is corrected.
            session.Tap("tap: Sign Up");
            session.Tap("button Sign Up");
            session.Answer("CANCEL", "Please enter username.");
            session.Type("Enter email address", User);
            session.Tap("button Sign Up");
            session.Answer("CANCEL", "Please enter password.");
            session.Type("Enter password", "abc");
            session.Type("Confirm password", "abd");
            session.Tap("button Sign Up");
            session.Answer("CANCEL", "Password and confirm password must be same!");
            session.Type("Confirm password", "abc");
            session.Tap("button Sign Up");
            session.Answer("CANCEL", "Please accept Terms And Conditions!");
            session.Tap("switch off");
            session.Tap("button Sign Up");
            // Only the server's refusal of the short password is dismissed with OK. Its text
            // starts with a space.
            session.Answer("OK", " The Password must be at least 6 and at most 20 characters long.");
            // Basic credentials built from the rejected sign-up must not authenticate, so no
            // account was created.
            Assert.Null(session.Cloud.Authenticate("Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("abc:" + User))));
        }

        [Fact]
        public void SetupChecksTheWifiAndGivesUpAfterEighteenPolls()
        {
            using PhoneSession session = new PhoneSession().LoggedIn().Start();
            session.Scan("TSCF242-0004,K3Y");
            session.Answer("CONTINUE", "Press continue");
            // With the SSID variable cleared, the app finds no Wi-Fi and refuses to continue.
            Environment.SetEnvironmentVariable("SMARTSENSOR_WIFI_SSID", null);
            session.Tap("button CONTINUE");
            session.Answer("OK", "Please select valid wifi and try again.");
            Environment.SetEnvironmentVariable("SMARTSENSOR_WIFI_SSID", "HomeNet");
            session.Tap("button CONTINUE");
            session.Type("Enter password", "wifi-pass");
            session.Tap("button SUBMIT");
            session.WaitFor("Verify Registration");
            // Removing the device from the Cloud makes every AddDeviceToUser poll fail.
            session.Cloud.Devices.RemoveAll(d => d.EqpId == "TSCF242-0004");

            session.Tap("button VERIFY");
            session.WaitFor("button VERIFY (disabled)");
            // Each pass skips up to 10 seconds until the request count reaches the poll number, so
            // 18 polls span about 180 seconds.
            for (int poll = 1; poll <= 18; poll++)
            {
                session.SkipTimeUntil(TimeSpan.FromSeconds(10), () => session.Requests.Count(p => p.EndsWith("AddDeviceToUser")) == poll);
            }
            // No alert may appear before the polling ends.
            Assert.DoesNotContain("-- alert", session.Screen);
            // The failure message appears within one further 10-second step after the 18th poll.
            session.SkipTimeUntil(TimeSpan.FromSeconds(10), () => session.Screen.Contains("Device registration unsuccessful. Please try again."));
            session.Answer("OK", "Device registration unsuccessful. Please try again.");
            // "button VERIFY" followed directly by a newline, with no "(disabled)" after it, shows
            // that the button is enabled again.
            session.WaitFor("Verify Registration", "button VERIFY\n");
        }

        [Fact]
        public void UnauthorizedAnswerSendsTheUserBackToLogin()
        {
            using PhoneSession session = new PhoneSession().SignedUp().SaveLogin(User, "not-the-password").Start();
            // The saved wrong password makes the first server call unauthorized. The app shows
            // this alert and then returns to the login screen.
            session.Answer("OK", "Something went wrong. Please login again");
            session.WaitFor("== Login ==");
        }
    }
}
