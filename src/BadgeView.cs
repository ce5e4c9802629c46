/*
 * Shows a short text in white on a rounded, coloured frame. Each of the two bindable properties
 * pushes its new value straight into the inner label's text or the frame's background.
 */
using Xamarin.Forms;

namespace SmartSensor
{
    /// <summary>
    /// A count in a coloured circle.
    /// </summary>
    public class BadgeView : Frame
    {
        /// <summary>
        /// The handler casts Content to Label, so if Content is replaced with another view or null,
        /// a later Text change throws.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(BadgeView), "",
            propertyChanged: (bindable, oldValue, newValue) => ((Label)((BadgeView)bindable).Content).Text = (string)newValue);

        public static readonly BindableProperty BadgeColorProperty = BindableProperty.Create(nameof(BadgeColor), typeof(Color), typeof(BadgeView), Color.Red,
            propertyChanged: (bindable, oldValue, newValue) => ((BadgeView)bindable).BackgroundColor = (Color)newValue);

        public BadgeView()
        {
            Padding = 2;
            CornerRadius = 12;
            HasShadow = false;
            // The changed handlers run only when a value changes, so the default red would never
            // reach the background unless it is copied in here.
            BackgroundColor = BadgeColor;
            Content = new Label { TextColor = Color.White, FontSize = 12, HorizontalTextAlignment = TextAlignment.Center };
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Color BadgeColor
        {
            get { return (Color)GetValue(BadgeColorProperty); }
            set { SetValue(BadgeColorProperty, value); }
        }
    }
}
