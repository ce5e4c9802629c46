// Stand-in for the popup plugin's page (Rg.Plugins.Popup): a page shown over the current one.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}
