// Stand-in for the phone that hosts the app (the Android head): sets up Xamarin.Forms on the
// headless platform, gives the page that becomes visible its platform and its Appearing, and
// holds the alerts and action sheets the app shows until the user answers them. As on the phone,
// only the main thread may show one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EspTouchMultiPlatformLIbrary;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SmartSensor.Phone
{
    public class Phone : IDisposable
    {
        private readonly List<object> dialogs = new List<object>();
        private Page shownPage;

        public Phone()
        {
            Device.PlatformServices = Platform;
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, PropertiesStore>();
            DependencyService.Register<IWifi, PhoneWifi>();
            DependencyService.Register<ISmartConfigHelper, SensorDeviceSetup>();
            string server = Environment.GetEnvironmentVariable("SMARTSENSOR_SERVER");
            if (!string.IsNullOrEmpty(server))
            {
                ServerDetail.BaseUrl = server;
            }
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => AddDialog(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => AddDialog(args));
            Platform.Idle += ShowVisiblePage;
            Screen = new Screen(this);
        }

        public HeadlessPlatform Platform { get; } = new HeadlessPlatform();

        public Screen Screen { get; }

        /// <summary>
        /// The alert or action sheet waiting for the user's answer, if any.
        /// </summary>
        public object Dialog
        {
            get
            {
                lock (dialogs)
                {
                    return dialogs.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// The page the user sees under any popup: the top modal page, or the main page, down
        /// through navigation and tabs to the current page.
        /// </summary>
        public Page VisiblePage
        {
            get
            {
                Page page = Application.Current?.MainPage;
                if (page == null)
                {
                    return null;
                }
                page = page.Navigation.ModalStack.LastOrDefault() ?? page;
                while (page is IPageContainer<Page> container && container.CurrentPage != null)
                {
                    page = container.CurrentPage;
                }
                return page;
            }
        }

        /// <summary>
        /// Creates the app and sends its start, as the phone does when the user opens it.
        /// </summary>
        public void Start()
        {
            Platform.BeginInvokeOnMainThread(() => new App().SendStart());
        }

        /// <summary>
        /// Answers the waiting alert or action sheet with one of its buttons.
        /// </summary>
        public bool Answer(string button)
        {
            object dialog = Dialog;
            if (dialog is AlertArguments alert && (Same(button, alert.Accept) || Same(button, alert.Cancel)))
            {
                Remove(dialog);
                alert.SetResult(Same(button, alert.Accept));
                return true;
            }
            if (dialog is ActionSheetArguments sheet)
            {
                string chosen = sheet.Buttons.Append(sheet.Cancel).Append(sheet.Destruction).FirstOrDefault(b => Same(button, b));
                if (chosen != null)
                {
                    Remove(dialog);
                    sheet.SetResult(chosen);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The phone's back button: closes the top popup or modal page, else goes back.
        /// </summary>
        public void Back()
        {
            Page main = Application.Current.MainPage;
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                PopupNavigation.Instance.PopAsync();
            }
            else if (main.Navigation.ModalStack.Count > 0)
            {
                main.Navigation.PopModalAsync();
            }
            else
            {
                main.SendBackButtonPressed();
            }
        }

        /// <summary>
        /// The user leaves the app: it is sent to sleep, which saves its properties, and stops.
        /// </summary>
        public void Dispose()
        {
            using (ManualResetEventSlim slept = new ManualResetEventSlim())
            {
                Platform.BeginInvokeOnMainThread(() =>
                {
                    Application.Current?.SendSleep();
                    slept.Set();
                });
                slept.Wait(TimeSpan.FromSeconds(5));
            }
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            Platform.Stop();
        }

        /// <summary>
        /// Sends Disappearing to the page shown before and Appearing to the visible page, when it
        /// has changed.
        /// </summary>
        public void ShowVisiblePage()
        {
            Page page = VisiblePage;
            if (page == shownPage)
            {
                return;
            }
            shownPage?.SendDisappearing();
            shownPage = page;
            for (Element element = page; element != null; element = element.Parent)
            {
                if (element is Page shown)
                {
                    shown.IsPlatformEnabled = true;
                }
            }
            page?.SendAppearing();
        }

        private void AddDialog(object dialog)
        {
            if (Platform.IsInvokeRequired)
            {
                throw new InvalidOperationException("Only the main thread can show a dialog.");
            }
            lock (dialogs)
            {
                dialogs.Add(dialog);
            }
        }

        private void Remove(object dialog)
        {
            lock (dialogs)
            {
                dialogs.Remove(dialog);
            }
        }

        private static bool Same(string answer, string button)
        {
            return button != null && string.Equals(answer.Trim(), button, StringComparison.OrdinalIgnoreCase);
        }
    }
}
