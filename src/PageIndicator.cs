using Xamarin.Forms;

namespace SmartSensor
{
    /// <summary>
    /// A dot for each setup step, the current one filled.
    /// </summary>
    public class PageIndicator : StackLayout
    {
        public PageIndicator(int currentIndex, int totalPages)
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.Center;
            for (int i = 0; i < totalPages; i++)
            {
                Children.Add(new Label { Text = i == currentIndex ? "●" : "○", TextColor = Color.FromHex("#0277BD"), FontSize = 20 });
            }
        }
    }
}
