/*
 * Builds a popup with a prompt, a text entry, a hidden validation label and two buttons. The
 * buttons only raise SaveButtonEventHandler or CancelButtonEventHandler. A handler reads
 * TextInputResult, may set IsValidationLabelVisible, and closes the popup with CloseAllPopup. With
 * no handler attached, a click does nothing and the popup stays open.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace SmartSensor
{
    /// <summary>
    /// A popup that asks for one line of text; Save and Cancel are left to the caller's handlers.
    /// </summary>
    public class Page1 : PopupPage
    {
        private readonly Entry txtInput;
        private readonly Label lblValidation;

        public event EventHandler SaveButtonEventHandler;
        public event EventHandler CancelButtonEventHandler;

        public Page1(string promptText, string initialText, string saveButtonText, string cancelButtonText, string validationText)
        {
            txtInput = new Entry { Text = initialText };
            // The validation text is fixed at construction; afterwards only its visibility
            // changes.
            lblValidation = new Label { Text = validationText, TextColor = Color.Red, IsVisible = false };
            Button btnSave = new Button { Text = saveButtonText };
            Button btnCancel = new Button { Text = cancelButtonText };
            // The sender is the popup rather than the button, so a handler can cast it to Page1.
            btnSave.Clicked += (sender, e) => SaveButtonEventHandler?.Invoke(this, e);
            btnCancel.Clicked += (sender, e) => CancelButtonEventHandler?.Invoke(this, e);

            Content = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = 20,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new Label { Text = promptText, FontSize = 18, TextColor = Color.Black },
                    txtInput,
                    lblValidation,
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { btnSave, btnCancel } }
                }
            };
        }

        public string TextInputResult
        {
            get { return txtInput.Text; }
        }

        public bool IsValidationLabelVisible
        {
            get { return lblValidation.IsVisible; }
            set { lblValidation.IsVisible = value; }
        }

        public void CloseAllPopup()
        {
            // Removes every popup on the stack, not just this one. The task is not awaited, so the
            // call returns before they close.
            PopupNavigation.Instance.PopAllAsync();
        }
    }
}
