/*
 * Makes an Image tappable. A single tap recognizer runs the bound Command with a null parameter
 * and then raises ItemTapped, so a page can use either or both.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace SmartSensor
{
    /// <summary>
    /// An image that runs its Command and raises ItemTapped when tapped.
    /// </summary>
    public class ImageButton : Image
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ImageButton));

        public event EventHandler ItemTapped;

        public ImageButton()
        {
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // CanExecute is never consulted, so the command runs even while it reports
                    // false.
                    Command?.Execute(null);
                    ItemTapped?.Invoke(this, EventArgs.Empty);
                })
            });
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
    }
}
