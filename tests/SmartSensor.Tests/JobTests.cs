/*
 * Each test acts out one job of the app through PhoneSession. A test builds a session, which
 * starts the server in-process on a free loopback port with a fresh temp home folder. It seeds the
 * user, devices, saved login or settings before Start, then drives the rendered screen by its text
 * with WaitFor, Tap, Type and Answer. It then checks the effects on the shared SensorCloud, the
 * settings store, push topics and the badge. Tests run one at a time because they share
 * environment variables and the static plugin singletons, which PhoneSession resets in its
 * constructor.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.Badge;
using Plugin.FirebasePushNotification;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Settings;
using Xunit;
using static SmartSensor.Tests.PhoneSession;

namespace SmartSensor.Tests
{
    /// <summary>
    /// One test for each job the app does, acted out on the phone's screen.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void StartOpensLoginWithoutSavedLoginAndTheTabsWithIt()
        {
            // Without SaveLogin there is no properties.json in the home folder, so the app opens
            // on Login. Setting reads CrossSettings with a null default, so NotNull means the app
            // stored a token on start.
            using (PhoneSession session = new PhoneSession().Start())
            {
                session.WaitFor("== Login ==", "button Sign In");
                Assert.NotNull(session.Setting("FCM_Token"));
            }
            using PhoneSession loggedIn = new PhoneSession().LoggedIn("TSCG230-0001").Start();
            loggedIn.WaitFor("My Devices *", "Alerts", "Settings", "TSCG230-0001");
        }

        [Fact]
        public void LogInRefusesEmptyFieldsAndWrongPasswordThenKeepsTheLogin()
        {
            using PhoneSession session = new PhoneSession().SignedUp().Start();
            session.WaitFor("== Login ==");
            session.Tap("button Sign In");
            // With both fields empty, only the username message is expected, answered with CANCEL.
            session.Answer("CANCEL", "Please enter username.");
            session.Type("Enter your email id", User);
            session.Type("Enter password", "wrong-1");
            session.Tap("button Sign In");
            session.Answer("OK", "Username or password is incorrect!");
            // Once the password is shown, the field renders its text after its placeholder, which
            // is what the next wait matches.
            session.Tap("Show Password");
            session.WaitFor("(Enter password): wrong-1");
            session.Type("Enter password", Password);
            session.Tap("button Sign In");
            session.WaitFor("My Devices *");

            // Start disposes the phone and builds a new one over the same home folder, so the
            // login kept by the successful sign-in takes it past Login.
            session.Start();
            session.WaitFor("My Devices *");
        }

        [Fact]
        public void SignUpMakesTheUserAndRewordsATakenName()
        {
            using PhoneSession session = new PhoneSession().Start();
            session.Tap("tap: Sign Up");
            session.WaitFor("== Sign Up ==");
            session.Type("Enter email address", User);
            session.Type("Enter password", Password);
            session.Type("Confirm password", Password);
            session.Tap("Show Password");
            session.WaitFor($"(Enter password): {Password}", $"(Confirm password): {Password}");
            session.Tap("switch off");
            session.Tap("button Sign Up");
            session.Answer("OK", "You will receive a verification email to the registered email address.");
            session.Tap("button Sign Up");
            session.Answer("OK", $" Username {User} is already taken.");
            session.Tap("tap: Sign In");
            session.WaitFor("== Login ==");
        }

        [Fact]
        public void TermsAndConditionsShowTheServersTermsUntilBack()
        {
            using PhoneSession session = new PhoneSession().Start();
            session.Tap("tap: Sign Up");
            session.Tap("Terms and Conditions");
            // Terms come from the same SensorCloud the server uses, so the first and third entries
            // must both be rendered; this needs at least three terms.
            session.WaitFor("- Terms And Conditions ==", session.Cloud.Terms[0], session.Cloud.Terms[2]);
            session.Tap("button Back");
            session.WaitFor("== Sign Up ==");
        }

        [Fact]
        public void ForgotPasswordSendsTheLinkToAKnownEmailOnly()
        {
            using PhoneSession session = new PhoneSession().SignedUp().Start();
            session.Tap("Forgot password ?");
            session.Tap("button RESET PASSWORD");
            session.Answer("CANCEL", "Please enter username.");
            session.Type("Enter email address", "nobody@example.com");
            session.Tap("button RESET PASSWORD");
            // An unknown email makes ForgotPassword return errors, and the app shows them under an
            // "Errors:" heading.
            session.Answer("OK", "Errors:", "No user is registered with nobody@example.com.");
            session.Type("Enter email address", User);
            session.Tap("button RESET PASSWORD");
            session.Answer("OK", "A reset password link is sent to the registered email id.");
            session.Tap("tap: Sign In");
            session.WaitFor("== Login ==");
        }

        [Fact]
        public void MyDevicesShowsReadingsBadgesAndTopicsAndRefreshes()
        {
            using PhoneSession session = new PhoneSession().LoggedIn("TSCG230-0001", "TSFC122-0002");
            CrossSettings.Current.AddOrUpdateValue("Badges", "{\"list\":[{\"Key\":\"TSCG230-0001\",\"Value\":\"4\"}]}");
            session.Start();
            string screen = session.WaitFor("Gas Detector", "TSCG230-0001", "5% (orange)", "Fire Detector", "TSFC122-0002", "System Healthy (green)", "Online");
            // The count 4 from the seeded badge must follow the bell icon on the same row.
            Assert.Matches(@"ic_notifications.png\)\s+4\s", screen);
            // One topic per mapped device, sorted because subscription order is not fixed.
            Assert.Equal(new[] { "Android_TSCG230-0001", "Android_TSFC122-0002" }, CrossFirebasePushNotification.Current.SubscribedTopics.OrderBy(t => t));

            // Cloud is the server's own singleton, so changing a device's Value changes what the
            // next GetLatestValue returns. Skipping two minutes fires the list's refresh timer.
            session.Cloud.Devices.First(d => d.EqpId == "TSFC122-0002").Value = "Fire";
            session.Platform.SkipTime(TimeSpan.FromMinutes(2));
            session.WaitFor("Fire (red)");

            // Opening the info page and coming back is done twice, each time returning to the
            // list.
            for (int i = 0; i < 2; i++)
            {
                session.Tap("TSFC122-0002");
                session.WaitFor("Fire Detector Information");
                session.Do("back");
                session.WaitFor("My Devices *");
            }
            // Requests holds every path the server saw. Waiting until exactly 4 GetLatestValue
            // calls have arrived lets the check of 5 below prove that one two-minute skip makes
            // exactly one more call.
            session.WaitUntil(() => session.Requests.Count(p => p.EndsWith("GetLatestValue")) == 4);
            session.Cloud.Devices.First(d => d.EqpId == "TSFC122-0002").Value = "System Healthy";
            session.Platform.SkipTime(TimeSpan.FromMinutes(2));
            session.WaitFor("System Healthy (green)");
            Assert.Equal(5, session.Requests.Count(p => p.EndsWith("GetLatestValue")));

            session.Cloud.Devices.First(d => d.EqpId == "TSFC122-0002").Value = "Fire";
            // Pull to refresh fetches at once, with no clock skip.
            session.Tap("pull to refresh");
            session.WaitFor("Fire (red)");

            session.Tap("] Alerts");
            session.WaitFor("All Alert Messages");
            // The value changes while on Alerts; the list shows it as soon as My Devices is back,
            // with no skip, so the reading is fetched again when returning to the tab.
            session.Cloud.Devices.First(d => d.EqpId == "TSFC122-0002").Value = "System Healthy";
            session.Tap("] My Devices");
            session.WaitFor("My Devices *", "System Healthy (green)");
            session.Cloud.Devices.First(d => d.EqpId == "TSFC122-0002").Value = "Fire";
            // After the tab switch the timer still refreshes: the gas row keeps 5% and the fire
            // row turns red again.
            session.Platform.SkipTime(TimeSpan.FromMinutes(2));
            session.WaitFor("5% (orange)", "Fire (red)");
        }

        [Fact]
        public void RowActionsRemoveChangeNetworkAndShowTheDevicesAlerts()
        {
            using PhoneSession session = new PhoneSession().LoggedIn("TSCG230-0001", "TSFC122-0002").Start();
            // Tap finds the line holding TSCG230-0001 and then the first later line holding the
            // bell, so this taps that row's bell rather than another row's.
            session.Tap("TSCG230-0001", "ic_notifications.png");
            string alerts = session.WaitFor("Gas Sensor Alert Messages", "10% (red)");
            // The per-device alert page must not list the other device's alerts.
            Assert.DoesNotContain("TSFC122-0002", alerts);
            session.Do("back");

            session.Tap("TSFC122-0002", "ic_more_vert.png");
            // The row's more icon opens an action sheet; Change Network Setting leads to the Wi-Fi
            // setup steps.
            session.Answer("Change Network Setting", "action sheet: Actions:");
            session.WaitFor("Then blue LED should start blinking fast.");
            session.Do("back");

            session.Tap("TSFC122-0002", "ic_more_vert.png");
            session.Answer("Click here to Remove Device", "action sheet: Actions:");
            session.Answer("REMOVE", "Remove this device?");
            session.Answer("OK", "Device removed successfully.");
            // RemoveDeviceFromUser clears Owner, the name and the inputs in the cloud. The row and
            // its push topic then go away.
            Assert.Null(session.Cloud.Devices.First(d => d.EqpId == "TSFC122-0002").Owner);
            // WaitUntil on Screen is used here because WaitFor can only wait for text to appear,
            // not to vanish.
            session.WaitUntil(() => !session.Screen.Contains("TSFC122-0002"));
            Assert.DoesNotContain("Android_TSFC122-0002", CrossFirebasePushNotification.Current.SubscribedTopics);
        }

        [Fact]
        public void DeviceInfoRenamesInThePopupAndRemoves()
        {
            using PhoneSession session = new PhoneSession().LoggedIn("TSCG230-0001").Start();
            session.Tap("TSCG230-0001");
            session.WaitFor("Gas Detector Information", "TSCG230");
            session.Tap("Click here to Change Device Name");
            // The popup's field has an empty placeholder, so Type("", …) targets it; it starts
            // filled with the current name.
            session.WaitFor("-- popup --", "Enter device name:", "text field (): Gas Detector");
            session.Type("", "");
            session.Tap("button Save");
            session.WaitFor("Ops! Can't leave this empty!");
            session.Type("", "  Kitchen ");
            session.Tap("button Save");
            session.Answer("OK", "Device name updated successfully.");
            // The saved name has no surrounding spaces, so the app trims "  Kitchen " before
            // sending.
            Assert.Equal("Kitchen", session.Cloud.Devices.First(d => d.EqpId == "TSCG230-0001").DeviceName);

            // Unanswered points the app at a listener that accepts connections but never replies.
            // Pending turns true once the app's connection is queued. Answered stops the listener,
            // which fails that request and points the app back at the server, so the error alert
            // appears.
            TcpListener silent = session.Unanswered();
            session.Tap("Click here to Change Device Name");
            session.Type("", "Hall");
            session.Tap("button Save");
            session.WaitUntil(silent.Pending);
            session.Answered(silent);
            session.Answer("OK", "Error occurred while updating device name. Please try again.");

            // Removal then goes to the real server again.
            session.Tap("Click here to Remove Device");
            session.Answer("REMOVE", "Remove this device?");
            session.Answer("OK", "Device removed successfully.");
            session.WaitFor("My Devices *");
            Assert.DoesNotContain("TSCG230-0001", session.Screen);
        }

        [Fact]
        public void ChangeInputsNamesRefusesLongNamesSavesAndCancels()
        {
            using PhoneSession session = new PhoneSession().LoggedIn("TRUEX-0003").Start();
            session.Tap("TRUEX-0003");
            session.Tap("Click here to change Inputs name");
            // 256 characters is one over the 255 limit, so the app refuses before sending.
            session.Type("Input1", new string('x', 256));
            session.Tap("button SAVE");
            session.Answer("CANCEL", "Device input length can not be more than 255 characters!");
            session.Type("Input1", "Door");
            session.Tap("button SAVE");
            session.Answer("OK", "Device inputs name updated successfully.");
            session.WaitFor("WiFi Extender Device Information");
            Assert.Equal("Door", session.Cloud.Devices.First(d => d.EqpId == "TRUEX-0003").Input1);

            session.Tap("Click here to change Inputs name");
            // Reopening the dialog shows the name just saved, and CANCEL leaves without saving.
            session.WaitFor("(Input1): Door");
            session.Tap("button CANCEL");
            session.WaitFor("WiFi Extender Device Information");
        }

        [Fact]
        public void DosAndDontsShowTheAdviceForTheDevicesType()
        {
            using PhoneSession session = new PhoneSession().LoggedIn("TSFC122-0002").Start();
            session.Tap("TSFC122-0002");
            session.Tap("Click here to know Dos and Donts");
            // The advice comes from the cloud's DosAndDonts, looked up by the device's gas or fire
            // type.
            session.WaitFor("Dos:", "Raise the alarm and leave the building at once.", "Donts:", "Do not use lifts.");
        }

        [Fact]
        public void AddADeviceByScanningItsCode()
        {
            using PhoneSession session = new PhoneSession().LoggedIn().Start();
            session.WaitFor("My Devices *");
            // Scan writes a PGM picture of a QR code holding this text and points
            // SMARTSENSOR_CAMERA at it, then taps the add button and SCAN.
            session.Scan("TSCG230-0001,K3Y");
            session.Answer("OK", "Device successfully assigned to user.");
            session.WaitFor("My Devices *", "TSCG230-0001");
            // The device had no owner, so adding it from the scan maps it to the user.
            Assert.Equal(User, session.Cloud.Devices.First(d => d.EqpId == "TSCG230-0001").Owner);
        }

        [Fact]
        public async Task WifiSetupHandsTheDeviceThePasswordAndVerifies()
        {
            using PhoneSession session = new PhoneSession().LoggedIn().Start();
            session.WaitFor("My Devices *");
            // For this device the scan leads into Wi-Fi setup instead of an immediate assignment.
            session.Scan("TSCF242-0004,K3Y");
            session.Answer("CONTINUE", "Press continue and follow the steps to add device to your mobile app.");
            session.WaitFor("Then blue LED should start blinking fast.", "●");
            // Location permission is expected to be granted by the time the setup steps show.
            Assert.Equal(PermissionStatus.Granted, await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location));
            session.Tap("button CONTINUE");
            // The SSID shown is the one PhoneSession put in SMARTSENSOR_WIFI_SSID.
            session.WaitFor("SSID:", "HomeNet", "toolbar: Refresh");
            // PhoneSession sets SMARTSENSOR_WIFI_PASSWORD to "wifi-pass", so any other password
            // fails smart configuration.
            session.Type("Enter password", "not-the-wifi-pass");
            session.Tap("button SUBMIT");
            session.Answer("OK", "Error occurred in smart configuration. Please try again.");
            session.Type("Enter password", "wifi-pass");
            session.Tap("button SUBMIT");
            session.WaitFor("Verify Registration");
            session.Tap("button VERIFY");
            TcpListener silent = session.Unanswered();
            // SkipTime runs on another thread so this thread can keep watching the silent listener
            // and the screen meanwhile.
            _ = Task.Run(() => session.Platform.SkipTime(TimeSpan.FromSeconds(10)));
            session.WaitUntil(silent.Pending);
            session.WaitFor("Verify Registration");
            session.Answered(silent);
            // The success alert only comes after further ten-second skips once the listener is
            // stopped. So verification goes on past the failed request: each step looks at the
            // screen, then skips.
            session.SkipTimeUntil(TimeSpan.FromSeconds(10), () => session.Screen.Contains("Device successfully assigned to user."));
            session.Answer("OK", "Device successfully assigned to user.");
            session.WaitFor("My Devices *", "TSCF242-0004");
        }

        [Fact]
        public void AlertsListEveryAlertAndResetAllBadges()
        {
            using PhoneSession session = new PhoneSession().LoggedIn("TSCG230-0001", "TSFC122-0002");
            // Seeded badges of 3 and 2 and an app badge of 5 must all be reset by opening Alerts.
            CrossSettings.Current.AddOrUpdateValue("Badges", "{\"list\":[{\"Key\":\"TSCG230-0001\",\"Value\":\"3\"},{\"Key\":\"TSFC122-0002\",\"Value\":\"2\"}]}");
            CrossBadge.Current.SetBadge(5);
            session.Start();
            session.Tap("] Alerts");
            string screen = session.WaitFor("All Alert Messages", "Fire Detector", "Fire (red)", "Gas Detector", "10% (red)", "06:40 PM");
            // Both times are on screen; the later 06:40 PM entry must come above 09:45 AM.
            Assert.True(screen.IndexOf("06:40 PM") < screen.IndexOf("09:45 AM"), "Newest first");
            // Splitting on "0" in quotes gives 3 pieces only when it occurs exactly twice, once
            // per seeded device.
            session.WaitUntil(() => CrossBadge.Current.Number == 0 && session.Setting("Badges").Split("\"0\"").Length == 3);

            // "{" is not valid JSON. Leaving for Settings and coming back makes Alerts load again,
            // and that load must fail with the error alert.
            CrossSettings.Current.AddOrUpdateValue("Badges", "{");
            session.Tap("] Settings");
            session.WaitFor("General Settings");
            session.Tap("] Alerts");
            session.Answer("CANCEL", "Error occurred while fetching alerts data.");
        }

        [Fact]
        public void SettingsKeepSoundOpenTheManualAndLogOut()
        {
            using PhoneSession session = new PhoneSession().LoggedIn("TSCG230-0001").Start();
            Uri opened = null;
            // UriOpened hands over the address the app asks the platform to open.
            session.Platform.UriOpened += uri => opened = uri;
            session.WaitFor("TSCG230-0001");
            session.Tap("] Settings");
            session.WaitFor("General Settings", User, "switch off");
            session.Tap("switch off");
            // Toggling the switch stores "TRUE" under the Sound setting.
            Assert.Equal("TRUE", session.Setting("Sound"));
            session.Tap("User Manual");
            session.WaitUntil(() => opened?.ToString() == "https://sensorvendor.example/Usermanuals/");

            session.Tap("Log Out");
            session.Answer("Yes", "Do you really want to logout?");
            session.WaitFor("== Login ==");
            // Logging out unsubscribes every topic and removes the Sound setting.
            Assert.Empty(CrossFirebasePushNotification.Current.SubscribedTopics);
            Assert.Null(session.Setting("Sound"));
            // A restart after logout lands on Login, so the saved login is gone too.
            session.Start();
            session.WaitFor("== Login ==");
        }

        [Fact]
        public void AboutUsShowsTheCompany()
        {
            using PhoneSession session = new PhoneSession().LoggedIn().Start();
            session.Tap("] Settings");
            session.Tap("About Us");
            session.WaitFor("== About Us ==", "Northwind Controls Co.", "Version 1.1");
        }
    }
}
