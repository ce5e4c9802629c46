// Stand-in for the popup plugin's navigation (Rg.Plugins.Popup): the stack of open popups,
// which the phone's screen shows over the current page.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        private readonly List<PopupPage> popupStack = new List<PopupPage>();

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get { return popupStack.ToArray(); }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            popupStack.Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The animate flag is ignored, and popping an empty stack does nothing here, whereas
        /// Rg.Plugins.Popup's PopAsync throws.
        /// </summary>
        public Task PopAsync(bool animate = true)
        {
            if (popupStack.Count > 0)
            {
                popupStack[popupStack.Count - 1].SendDisappearing();
                popupStack.RemoveAt(popupStack.Count - 1);
            }
            return Task.CompletedTask;
        }

        public async Task PopAllAsync(bool animate = true)
        {
            while (popupStack.Count > 0)
            {
                await PopAsync(animate);
            }
        }
    }
}
