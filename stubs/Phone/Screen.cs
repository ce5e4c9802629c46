// Stand-in for the phone's screen and touch: shows the visible page as text, each element a
// user can act on numbered, and carries out the user's commands on those numbers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Plugin.Badge;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SmartSensor.Phone
{
    public class Screen
    {
        public const string Help = "Commands: tap N, type N text, answer BUTTON, back, quit";

        private readonly Phone phone;
        private readonly List<(Entry Entry, Action Tap)> elements = new List<(Entry, Action)>();

        public Screen(Phone phone)
        {
            this.phone = phone;
        }

        /// <summary>
        /// The screen as text; the numbers in it are the ones the next command refers to. The page
        /// shown has appeared, so a command acts on a page that is in use.
        /// </summary>
        public string Render()
        {
            phone.ShowVisiblePage();
            elements.Clear();
            StringBuilder text = new StringBuilder();
            Page page = phone.VisiblePage;
            if (page == null)
            {
                return "(starting)";
            }
            if (CrossBadge.Current.Number > 0)
            {
                text.AppendLine($"(icon badge: {CrossBadge.Current.Number})");
            }
            text.AppendLine($"== {page.Title} ==");
            if (page.Parent is TabbedPage tabs)
            {
                text.AppendLine("tabs: " + string.Join("  ", tabs.Children.Select(tab =>
                    $"[{Add(() => tabs.CurrentPage = tab)}] {tab.Title}{(tab == page ? " *" : "")}")));
            }
            NavigationPage navigation = Ancestors(page).OfType<NavigationPage>().FirstOrDefault();
            if (navigation != null && navigation.Navigation.NavigationStack.Count > 1)
            {
                text.AppendLine($"[{Add(() => navigation.PopAsync())}] < back");
            }
            foreach (ToolbarItem item in Ancestors(page).SelectMany(p => p.ToolbarItems))
            {
                text.AppendLine($"[{Add(() => ((IMenuItemController)item).Activate())}] toolbar: {item.Text}");
            }
            Page popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                text.AppendLine("-- popup --");
            }
            Walk(popup ?? page, text, "");
            object dialog = phone.Dialog;
            if (dialog is AlertArguments alert)
            {
                text.AppendLine($"-- alert: {alert.Title} --").AppendLine(alert.Message);
                text.AppendLine("answer: " + string.Join(" | ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null)));
            }
            else if (dialog is ActionSheetArguments sheet)
            {
                text.AppendLine($"-- action sheet: {sheet.Title} --");
                text.AppendLine("answer: " + string.Join(" | ", sheet.Buttons.Append(sheet.Destruction).Append(sheet.Cancel).Where(b => b != null)));
            }
            return text.ToString();
        }

        /// <summary>
        /// Carries out one command; returns what to tell the user, or null.
        /// </summary>
        public string Execute(string command)
        {
            string[] words = command.Trim().Split(' ', 3);
            switch (words[0])
            {
                case "tap":
                case "type":
                    if (phone.Dialog != null)
                    {
                        return "Answer the alert first.";
                    }
                    if (words.Length < 2 || !int.TryParse(words[1], out int number) || number < 1 || number > elements.Count)
                    {
                        return "No such number on the screen.";
                    }
                    var element = elements[number - 1];
                    if (words[0] == "type")
                    {
                        if (element.Entry == null)
                        {
                            return "That is not a text field.";
                        }
                        // The whole text is set at once, so TextChanged fires a single time with
                        // all of it, where typing on a phone changes the text one character at a
                        // time.
                        element.Entry.Text = words.Length > 2 ? words[2] : "";
                    }
                    else
                    {
                        element.Tap();
                    }
                    return null;
                case "answer":
                    return phone.Answer(command.Trim().Substring(6)) ? null : "No such button.";
                case "back":
                    phone.Back();
                    return null;
                default:
                    return Help;
            }
        }

        private int Add(Action tap, Entry entry = null)
        {
            elements.Add((entry, tap));
            return elements.Count;
        }

        private static IEnumerable<Page> Ancestors(Page page)
        {
            for (Element element = page; element != null; element = element.Parent)
            {
                if (element is Page found)
                {
                    yield return found;
                }
            }
        }

        /// <summary>
        /// What a label or a picture shows, with the colours that tell an alarm from health.
        /// </summary>
        private static string LineOf(Element element)
        {
            if (element is Label label && !string.IsNullOrEmpty(label.Text))
            {
                Color colour = label.TextColor;
                // Of the text colours only red, orange and green are named; any other colour
                // prints like the default.
                return label.Text + (colour == Color.Red ? " (red)" : colour == Color.Orange ? " (orange)" : colour == Color.Green ? " (green)" : "");
            }
            return element is Image image && image.Source is FileImageSource file ? $"(picture {file.File})" : null;
        }

        private void Walk(Element element, StringBuilder text, string indent)
        {
            // Only IsVisible hides an element here; one with zero opacity, zero size or scrolled
            // out of view is still listed, unlike on a phone's screen.
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            string line = LineOf(element);
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                // Every tap recognizer fires on one tap, whatever its NumberOfTapsRequired, where
                // on a phone a double-tap recognizer needs two taps.
                int number = Add(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList().ForEach(t => t.SendTapped(view)));
                text.AppendLine($"{indent}[{number}] tap:" + (line == null ? "" : " " + line));
                if (line != null)
                {
                    return;
                }
                indent += "    ";
            }
            else if (line != null)
            {
                text.AppendLine(indent + line);
            }
            switch (element)
            {
                case Entry entry:
                    string shown = entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text;
                    text.AppendLine($"{indent}[{Add(() => { }, entry)}] text field ({entry.Placeholder}): {shown}");
                    break;
                case Button button:
                    text.AppendLine($"{indent}[{Add(() => { if (button.IsEnabled) button.SendClicked(); })}] button {button.Text}{(button.IsEnabled ? "" : " (disabled)")}");
                    break;
                case Switch toggle:
                    text.AppendLine($"{indent}[{Add(() => toggle.IsToggled = !toggle.IsToggled)}] switch {(toggle.IsToggled ? "on" : "off")}");
                    break;
                case WebView web when web.Source is HtmlWebViewSource html:
                    // The page's HTML is printed as it stands, not laid out as a phone's web view
                    // would render it.
                    text.AppendLine(indent + html.Html);
                    break;
                case ListView list:
                    if (list.IsPullToRefreshEnabled)
                    {
                        text.AppendLine($"{indent}[{Add(() => list.BeginRefresh())}] pull to refresh");
                    }
                    ITemplatedItemsList<Cell> rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    for (int i = 0; i < rows.Count; i++)
                    {
                        int row = i;
                        text.AppendLine($"{indent}[{Add(() => list.NotifyRowTapped(row, rows[row]))}] row {row + 1}:");
                        if (rows[i] is ViewCell cell)
                        {
                            Walk(cell.View, text, indent + "    ");
                        }
                    }
                    return;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                Walk(child, text, indent);
            }
        }
    }
}
