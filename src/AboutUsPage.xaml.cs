/*
 * Code-behind for an about page whose constructor only loads its compiled XAML layout.
 */
using Plugin.Settings;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace SmartSensor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutUsPage : ContentPage
    {
        public AboutUsPage()
        {
            InitializeComponent();
        }
    }
}
