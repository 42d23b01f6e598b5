// Part of the Android stand-in written for this project: reads what the phone's screen shows - the
// current page's visible elements in reading order - into lines of text that the screen prints and
// that its commands find elements by. Runs on the UI thread.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Xamarin.Forms.Platform.Android
{
    sealed class ScreenLine
    {
        public const string Title = "title";
        public const string Label = "label";
        public const string Field = "field";
        public const string Button = "button";
        public const string Toolbar = "toolbar";
        public const string Tap = "tap";
        public const string Picker = "picker";
        public const string Radio = "radio";
        public const string List = "list";
        public const string Item = "item";
        public const string Other = "other";

        public string Kind;
        public int Depth;
        public string Text;
        // The text that commands match this line by (button text, placeholder, picker title...).
        public string Name;
        // For a field: the label just before it.
        public string LabelBefore;
        public object Element;
        // For a list item: its list, index and cell.
        public ListView ListOwner;
        public int Index;
        public Cell Cell;
    }

    sealed class ScreenReader
    {
        static readonly Assembly formsAssembly = typeof(View).Assembly;

        public readonly List<ScreenLine> Lines = new List<ScreenLine>();

        // The flyout page around the current page, if there is one.
        public FlyoutPage Flyout;

        public void Read()
        {
            var top = Phone.DisplayedPages().FirstOrDefault();
            if (top == null)
            {
                Add(0, ScreenLine.Title, "=== (no page) ===");
                return;
            }
            var page = top;
            while (true)
            {
                if (page is FlyoutPage flyout)
                {
                    Flyout = Flyout ?? flyout;
                    page = flyout.Detail;
                }
                else if (page is IPageContainer<Page> container && container.CurrentPage != null)
                {
                    page = container.CurrentPage;
                }
                else
                {
                    break;
                }
            }
            if (page == null)
            {
                Add(0, ScreenLine.Title, "=== (no page) ===");
                return;
            }
            var type = page.GetType().Name;
            Add(0, ScreenLine.Title, string.IsNullOrEmpty(page.Title) ? "=== (" + type + ") ===" : "=== " + page.Title + " (" + type + ") ===");
            if (Flyout != null)
            {
                Add(0, ScreenLine.Other, "[Menu]");
            }
            for (Element element = page; element is Page owner; element = element.Parent)
            {
                foreach (var item in owner.ToolbarItems)
                {
                    var line = Add(0, ScreenLine.Toolbar, "[Toolbar] " + item.Text + (item.IsEnabled ? "" : " (disabled)"));
                    line.Name = item.Text;
                    line.Element = item;
                }
            }
            if (Flyout != null && Flyout.IsPresented)
            {
                Add(0, ScreenLine.Other, "--- Menu ---");
                Visit(Flyout.Flyout, 1, null);
                Add(0, ScreenLine.Other, "--- End of menu ---");
            }
            if (page.IsBusy)
            {
                Add(0, ScreenLine.Other, "[Busy]");
            }
            Visit(page, 0, null);
        }

        ScreenLine Add(int depth, string kind, string text)
        {
            var line = new ScreenLine { Depth = depth, Kind = kind, Text = text };
            Lines.Add(line);
            return line;
        }

        void Visit(Element element, int depth, Collector texts)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            if (element is Page)
            {
                if (element is ContentPage contentPage)
                {
                    Visit(contentPage.Content, depth, texts);
                }
                return;
            }
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                var line = Add(depth, ScreenLine.Tap, null);
                line.Element = view;
                var inner = new Collector(texts);
                VisitView(view, depth + 1, inner);
                line.Name = inner.Joined;
                line.Text = "[Tap] " + (line.Name.Length > 0 ? line.Name : "(no text)") + Disabled(view);
                return;
            }
            VisitView(element, depth, texts);
        }

        void VisitView(Element element, int depth, Collector texts)
        {
            switch (element)
            {
                case Label label:
                    var text = LabelText(label);
                    if (!string.IsNullOrEmpty(text))
                    {
                        if (texts != null)
                        {
                            texts.Add(text);
                        }
                        else
                        {
                            Add(depth, ScreenLine.Label, text).Element = label;
                        }
                    }
                    break;
                case InputView input when input is Entry || input is Editor:
                    var value = input.Text ?? "";
                    if (input is Entry entry && entry.IsPassword)
                    {
                        value = new string('*', value.Length);
                    }
                    AddField(depth, "[" + input.GetType().Name + Quoted(input.Placeholder) + "] " + value
                        + (input.IsReadOnly ? " (read-only)" : "") + Disabled(input), input.Placeholder, input);
                    break;
                case Slider slider:
                    AddField(depth, "[Slider] " + Number(slider.Value) + " (" + Number(slider.Minimum) + " to " + Number(slider.Maximum) + ")"
                        + Disabled(slider), null, slider);
                    break;
                case Button button:
                    var buttonText = Transform(button.Text, button.TextTransform);
                    var buttonLine = Add(depth, ScreenLine.Button, "[Button] " + buttonText + Disabled(button));
                    buttonLine.Name = buttonText;
                    buttonLine.Element = button;
                    break;
                case Picker picker:
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)";
                    var pickerLine = Add(depth, ScreenLine.Picker, "[Picker" + Quoted(picker.Title) + "] " + selected
                        + " (" + string.Join(" | ", picker.Items) + ")" + Disabled(picker));
                    pickerLine.Name = picker.Title;
                    pickerLine.Element = picker;
                    break;
                case RadioButton radio:
                    var content = radio.ContentAsString();
                    var radioLine = Add(depth, ScreenLine.Radio, "[Radio] " + (radio.IsChecked ? "(x) " : "( ) ") + content + Disabled(radio));
                    radioLine.Name = content;
                    radioLine.Element = radio;
                    break;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        Add(depth, ScreenLine.Other, "[Busy]");
                    }
                    break;
                case WebView web:
                    if (web.Source is HtmlWebViewSource html)
                    {
                        Add(depth, ScreenLine.Other, "[Web] " + HtmlText(html.Html));
                    }
                    else if (web.Source is UrlWebViewSource url)
                    {
                        Add(depth, ScreenLine.Other, "[Web] " + url.Url);
                    }
                    break;
                case Image image when texts == null && image.Source is FileImageSource file:
                    Add(depth, ScreenLine.Other, "[Image] " + file.File);
                    break;
                case ListView list:
                    VisitList(list, depth);
                    break;
                case Layout layout:
                    foreach (var child in Children(layout))
                    {
                        Visit(child, depth, texts);
                    }
                    break;
                case View view when view.GetType().Assembly != formsAssembly:
                    var properties = OwnProperties(view).Select(p => p.Name + ": " + Describe(p.Value, 1));
                    Add(depth, ScreenLine.Other, "[" + view.GetType().Name + "] " + string.Join(", ", properties)).Element = view;
                    break;
            }
        }

        void AddField(int depth, string text, string name, View view)
        {
            var previous = Lines.LastOrDefault();
            var line = Add(depth, ScreenLine.Field, text);
            line.Name = name;
            line.Element = view;
            line.LabelBefore = previous?.Kind == ScreenLine.Label ? previous.Text : null;
        }

        void VisitList(ListView list, int depth)
        {
            var head = Add(depth, ScreenLine.List, "[List]" + (list.IsRefreshing ? " (refreshing)" : "") + Disabled(list));
            head.Element = list;
            if (list.HeaderElement is View header)
            {
                Visit(header, depth + 1, null);
            }
            var items = list.TemplatedItems;
            for (var i = 0; i < items.Count; i++)
            {
                var cell = items[i];
                var line = Add(depth + 1, ScreenLine.Item, null);
                line.ListOwner = list;
                line.Index = i;
                line.Cell = cell;
                var texts = new Collector(null);
                switch (cell)
                {
                    case ViewCell viewCell:
                        Visit(viewCell.View, depth + 2, texts);
                        break;
                    case TextCell textCell:
                        texts.Add(textCell.Text);
                        texts.Add(textCell.Detail);
                        break;
                }
                line.Name = texts.Joined;
                var selected = list.SelectedItem != null && Equals(list.SelectedItem, cell.BindingContext);
                line.Text = "* " + line.Name + (selected ? " (selected)" : "") + (cell.IsEnabled ? "" : " (disabled)");
            }
            if (items.Count == 0)
            {
                head.Text += " (empty)";
            }
            if (list.FooterElement is View footer)
            {
                Visit(footer, depth + 1, null);
            }
        }

        static IEnumerable<Element> Children(Layout layout)
        {
            if (layout is Grid grid)
            {
                return grid.Children.Select((child, i) => (child, i))
                    .OrderBy(c => Grid.GetRow(c.child)).ThenBy(c => Grid.GetColumn(c.child)).ThenBy(c => c.i)
                    .Select(c => (Element)c.child);
            }
            return layout.LogicalChildren;
        }

        static string LabelText(Label label)
        {
            var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
            if (label.TextType == TextType.Html && text != null)
            {
                text = HtmlText(text);
            }
            return Transform(text, label.TextTransform);
        }

        static string Transform(string text, TextTransform transform)
        {
            if (text == null)
            {
                return "";
            }
            switch (transform)
            {
                case TextTransform.Uppercase:
                    return text.ToUpper(CultureInfo.CurrentCulture);
                case TextTransform.Lowercase:
                    return text.ToLower(CultureInfo.CurrentCulture);
                default:
                    return text;
            }
        }

        // The text a browser shows for this HTML: tags dropped, entities decoded, one line per block.
        static string HtmlText(string html)
        {
            if (html == null)
            {
                return "";
            }
            var text = Regex.Replace(html, @"<(script|style)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<br\s*/?>|</(p|div|h[1-6]|li|tr|ul|ol|table)\s*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", "");
            text = WebUtility.HtmlDecode(text);
            var lines = text.Split('\n')
                .Select(line => Regex.Replace(line, @"[\s\u00a0]+", " ").Trim())
                .Where(line => line.Length > 0);
            return string.Join("\n", lines);
        }

        // The bindable properties that the element's own (not Xamarin.Forms) classes declare.
        static IEnumerable<(string Name, object Value)> OwnProperties(BindableObject element)
        {
            for (var type = element.GetType(); type != null && type.Assembly != formsAssembly; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
                {
                    if (field.GetValue(null) is BindableProperty property)
                    {
                        yield return (property.PropertyName, element.GetValue(property));
                    }
                }
            }
        }

        static string Describe(object value, int level)
        {
            if (value == null)
            {
                return "(none)";
            }
            if (value is Element element && level < 4)
            {
                var properties = OwnProperties(element).Select(p => " " + p.Name + "=" + Describe(p.Value, level + 1));
                return element.GetType().Name + string.Concat(properties);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        static string Number(double value)
        {
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }

        static string Quoted(string text)
        {
            return string.IsNullOrEmpty(text) ? "" : " \"" + text + "\"";
        }

        static string Disabled(VisualElement element)
        {
            return element.IsEnabled ? "" : " (disabled)";
        }

        // Texts of the labels inside a tappable element or a list item; nested collectors also pass
        // their texts to the outer one.
        sealed class Collector
        {
            readonly Collector outer;
            readonly List<string> texts = new List<string>();

            public Collector(Collector outer)
            {
                this.outer = outer;
            }

            public string Joined => string.Join(" | ", texts);

            public void Add(string text)
            {
                if (string.IsNullOrEmpty(text))
                {
                    return;
                }
                texts.Add(text);
                outer?.Add(text);
            }
        }
    }
}
