// Part of the Android stand-in written for this project: the phone's screen as text. After each step
// it prints the current page, the open alerts and what the phone showed since the last step
// (notifications, sounds, speech, browser opens); it takes the user's typed commands and the phone's
// own events (push messages, push tokens, app links). See Commands below.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Firebase.Messaging;

namespace Xamarin.Forms.Platform.Android
{
    public class TextScreen
    {
        public const string Commands =
            "type <field>=<text>, tap <text>, pick <picker>=<item>, select <text>, refresh, answer <button>, back, menu, "
            + "wait <text> [seconds], push key=value;key=value, token <token>, link <uri>, show, quit";

        bool waitFailed;

        internal TextScreen()
        {
        }

        // How long the app must stay idle before the screen is printed.
        public TimeSpan QuietPeriod { get; set; } = TimeSpan.FromMilliseconds(300);

        // The same while an async handler of the app is still running (for example waiting for the
        // care service).
        public TimeSpan BusyQuietPeriod { get; set; } = TimeSpan.FromSeconds(2);

        // The longest a step waits for the app to settle.
        public TimeSpan SettleLimit { get; set; } = TimeSpan.FromSeconds(10);

        // The screen now, with what was shown since the last step.
        public string Show()
        {
            return OnUi(() => Render(true), out var text) ? text : NotResponding();
        }

        // Runs one command and returns what the screen prints after it: the screen, or a line
        // starting with "ERROR: ".
        public string Do(string command)
        {
            command = (command ?? "").Trim();
            var space = command.IndexOf(' ');
            var verb = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
            var argument = space < 0 ? "" : command.Substring(space + 1).Trim();
            switch (verb)
            {
                case "type":
                    return Act(() => Type(argument));
                case "tap":
                    return Act(() => Tap(argument));
                case "pick":
                    return Act(() => Pick(argument));
                case "select":
                    return Act(() => Select(argument));
                case "refresh":
                    return Act(Refresh);
                case "answer":
                    return Act(() => Answer(argument));
                case "back":
                    return Act(Back);
                case "menu":
                    return Act(Menu);
                case "link":
                    return Act(() => Link(argument));
                case "wait":
                    return Wait(argument);
                case "push":
                    return Push(argument);
                case "token":
                    return Token(argument);
                case "show":
                    return Show();
                case "quit":
                    return "";
                default:
                    return Error("unknown command \"" + command + "\"; commands: " + Commands);
            }
        }

        // Shows the screen, then runs the commands read from input, one a line, until its end or
        // "quit". Empty lines and lines starting with # are skipped. Returns 1 when a wait failed (and
        // stops there), else 0.
        public int Run(TextReader input, TextWriter output, bool echo = false)
        {
            output.Write(Show());
            output.Flush();
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (echo)
                {
                    output.WriteLine("> " + line);
                }
                if (line == "quit")
                {
                    break;
                }
                output.Write(Do(line));
                output.Flush();
                if (waitFailed)
                {
                    return 1;
                }
            }
            return 0;
        }

        // Waits until the app is idle: no work queued on its UI thread, no timer due, for the quiet
        // period. Returns false when it was still busy at the settle limit.
        public bool Settle()
        {
            var ui = UiThread.Instance;
            var start = Environment.TickCount64;
            while (Environment.TickCount64 - start < SettleLimit.TotalMilliseconds)
            {
                Thread.Sleep(20);
                var busy = CountingContext.Operations > 0 && Phone.Alerts.Count == 0;
                var quiet = (long)(busy ? BusyQuietPeriod : QuietPeriod).TotalMilliseconds;
                if (ui.Pending == 0 && Environment.TickCount64 - ui.LastActivity >= quiet
                    && Phone.Services?.TimerDueWithin(quiet) != true)
                {
                    return true;
                }
            }
            return false;
        }

        // Runs a user's action on the UI thread (it returns an error or null), waits for the app to
        // settle and shows the screen.
        string Act(Func<string> action)
        {
            string error;
            try
            {
                if (!OnUi(action, out error))
                {
                    return NotResponding();
                }
            }
            catch (Exception e)
            {
                UiThread.Report("UI thread", e);
                error = null;
            }
            if (error != null)
            {
                return Error(error);
            }
            return SettleAndShow();
        }

        string SettleAndShow()
        {
            var settled = Settle();
            var screen = Show();
            return settled ? screen : screen.TrimEnd('\n') + "\n(the app is still busy)\n\n";
        }

        bool OnUi<T>(Func<T> func, out T result)
        {
            return UiThread.Instance.TryInvoke(func, SettleLimit + SettleLimit, out result);
        }

        string NotResponding()
        {
            return Error("the app isn't responding: its UI thread has been busy for " + (SettleLimit + SettleLimit).TotalSeconds + " s");
        }

        static string Error(string message)
        {
            return "ERROR: " + message + "\n";
        }

        static ScreenReader Read()
        {
            var reader = new ScreenReader();
            reader.Read();
            return reader;
        }

        // The screen as text; take: the shown texts are taken (else only looked at).
        static string Render(bool take)
        {
            var text = new StringBuilder();
            foreach (var line in Read().Lines)
            {
                Append(text, line.Depth, line.Text);
            }
            foreach (var alert in Phone.Alerts)
            {
                Append(text, 0, "[Alert] " + alert.Title);
                Append(text, 1, alert.Message);
                Append(text, 1, string.Concat(new[] { alert.Accept, alert.Cancel }.Where(b => b != null).Select(b => "[" + b + "] ")).TrimEnd());
            }
            foreach (var shown in take ? Phone.TakeShown() : Phone.PeekShown())
            {
                Append(text, 0, ">> " + shown);
            }
            return text.Append('\n').ToString();
        }

        static void Append(StringBuilder text, int depth, string lines)
        {
            if (string.IsNullOrEmpty(lines))
            {
                return;
            }
            // Lines after the first are indented one step more.
            var indent = depth * 2;
            foreach (var line in lines.Split('\n'))
            {
                text.Append(' ', indent).Append(line.TrimEnd('\r')).Append('\n');
                indent = depth * 2 + 2;
            }
        }

        // The line whose names match the text: the same text first, then the same ignoring case, then
        // containing it ignoring case; the first in reading order.
        static ScreenLine Match(IEnumerable<ScreenLine> lines, string text, Func<ScreenLine, IEnumerable<string>> names)
        {
            var list = lines.ToList();
            var tests = new Func<string, bool>[]
            {
                name => name == text,
                name => string.Equals(name, text, StringComparison.OrdinalIgnoreCase),
                name => name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
            };
            foreach (var test in tests)
            {
                var line = list.FirstOrDefault(l => names(l).Any(name => !string.IsNullOrEmpty(name) && test(name)));
                if (line != null)
                {
                    return line;
                }
            }
            return null;
        }

        // "#n" picks the n-th line; anything else is matched by name.
        static ScreenLine Find(List<ScreenLine> lines, string what, Func<ScreenLine, IEnumerable<string>> names)
        {
            if (what.StartsWith("#") && int.TryParse(what.Substring(1), out var n))
            {
                return n >= 1 && n <= lines.Count ? lines[n - 1] : null;
            }
            return Match(lines, what, names);
        }

        static bool Split(string argument, out string left, out string right)
        {
            var equals = argument.IndexOf('=');
            left = equals < 0 ? argument : argument.Substring(0, equals).Trim();
            right = equals < 0 ? null : argument.Substring(equals + 1);
            return equals > 0;
        }

        static string AlertOpen()
        {
            return Phone.Alerts.Count > 0 ? "an alert is open; answer it first (answer <button>)" : null;
        }

        string Type(string argument)
        {
            if (!Split(argument, out var name, out var text))
            {
                return "usage: type <field>=<text>";
            }
            if (AlertOpen() is string open)
            {
                return open;
            }
            var fields = Read().Lines.Where(l => l.Kind == ScreenLine.Field).ToList();
            var field = Find(fields, name, l => new[] { l.Name, l.LabelBefore });
            if (field == null)
            {
                return "no field \"" + name + "\" on the screen";
            }
            var view = (View)field.Element;
            if (!view.IsEnabled || view is InputView readOnly && readOnly.IsReadOnly)
            {
                return "the field \"" + name + "\" cannot be changed";
            }
            if (view is Slider slider)
            {
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                {
                    return "a slider takes a number, not \"" + text + "\"";
                }
                slider.Value = value;
            }
            else
            {
                var input = (InputView)view;
                input.Text = text.Length > input.MaxLength ? text.Substring(0, input.MaxLength) : text;
            }
            return null;
        }

        string Tap(string text)
        {
            if (text.Length == 0)
            {
                return "usage: tap <text>";
            }
            if (AlertOpen() is string open)
            {
                return open;
            }
            var kinds = new[] { ScreenLine.Button, ScreenLine.Toolbar, ScreenLine.Tap, ScreenLine.Radio };
            // The page's own items are matched before toolbar items of the same name (a confirm
            // button over the page may repeat the toolbar item that opened it).
            var line = Match(Read().Lines.Where(l => kinds.Contains(l.Kind)).OrderBy(l => l.Kind == ScreenLine.Toolbar), text, l => new[] { l.Name });
            if (line == null)
            {
                return "nothing to tap shows \"" + text + "\"";
            }
            switch (line.Element)
            {
                case ToolbarItem item:
                    if (!item.IsEnabled)
                    {
                        return "\"" + text + "\" is disabled";
                    }
                    ((IMenuItemController)item).Activate();
                    return null;
                case VisualElement element when !element.IsEnabled:
                    return "\"" + text + "\" is disabled";
                case Button button:
                    button.SendClicked();
                    return null;
                case RadioButton radio:
                    radio.IsChecked = true;
                    return null;
                case View view:
                    foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    {
                        recognizer.SendTapped(view);
                    }
                    return null;
            }
            return null;
        }

        string Pick(string argument)
        {
            if (!Split(argument, out var name, out var text))
            {
                return "usage: pick <picker>=<item>";
            }
            if (AlertOpen() is string open)
            {
                return open;
            }
            var pickers = Read().Lines.Where(l => l.Kind == ScreenLine.Picker).ToList();
            var line = Find(pickers, name, l => new[] { l.Name });
            if (line == null)
            {
                return "no picker \"" + name + "\" on the screen";
            }
            var picker = (Picker)line.Element;
            if (!picker.IsEnabled)
            {
                return "the picker \"" + name + "\" is disabled";
            }
            var items = picker.Items.Select((item, index) => new ScreenLine { Name = item, Index = index });
            var choice = Match(items, text.Trim(), l => new[] { l.Name });
            if (choice == null)
            {
                return "the picker \"" + name + "\" has no item \"" + text.Trim() + "\"";
            }
            picker.SelectedIndex = choice.Index;
            return null;
        }

        string Select(string text)
        {
            if (text.Length == 0)
            {
                return "usage: select <text>";
            }
            if (AlertOpen() is string open)
            {
                return open;
            }
            var line = Match(Read().Lines.Where(l => l.Kind == ScreenLine.Item), text, l => new[] { l.Name });
            if (line == null)
            {
                return "no list item shows \"" + text + "\"";
            }
            if (!line.ListOwner.IsEnabled || !line.Cell.IsEnabled)
            {
                return "the list item \"" + text + "\" is disabled";
            }
            line.ListOwner.NotifyRowTapped(line.Index, line.Cell);
            return null;
        }

        string Refresh()
        {
            if (AlertOpen() is string open)
            {
                return open;
            }
            var list = Read().Lines.Where(l => l.Kind == ScreenLine.List).Select(l => (ListView)l.Element)
                .FirstOrDefault(l => l.IsPullToRefreshEnabled);
            if (list == null)
            {
                return "no list on the screen can be pulled to refresh";
            }
            if (!list.IsEnabled || !list.RefreshAllowed)
            {
                return "the list cannot be refreshed now";
            }
            list.SetValueFromRenderer(ListView.IsRefreshingProperty, true);
            list.SendRefreshing();
            return null;
        }

        string Answer(string text)
        {
            var alert = Phone.Alerts.LastOrDefault();
            if (alert == null)
            {
                return "no alert is open";
            }
            var buttons = new[] { alert.Accept, alert.Cancel }.Select((b, i) => new ScreenLine { Name = b, Index = i });
            var button = Match(buttons, text, l => new[] { l.Name });
            if (button == null)
            {
                return "the alert has no button \"" + text + "\"";
            }
            Phone.Answer(alert, button.Index == 0);
            return null;
        }

        string Back()
        {
            var alert = Phone.Alerts.LastOrDefault();
            if (alert != null)
            {
                Phone.Answer(alert, false);
                return null;
            }
            if (Phone.Activity == null)
            {
                return "no app is running";
            }
            Phone.Activity.OnBackPressed();
            return null;
        }

        string Menu()
        {
            if (AlertOpen() is string open)
            {
                return open;
            }
            var flyout = Read().Flyout;
            if (flyout == null)
            {
                return "this page has no menu";
            }
            flyout.IsPresented = true;
            return null;
        }

        string Link(string argument)
        {
            if (!Uri.TryCreate(argument, UriKind.Absolute, out var uri))
            {
                return "usage: link <absolute uri>";
            }
            if (Application.Current == null)
            {
                return "no app is running";
            }
            Application.Current.SendOnAppLinkRequestReceived(uri);
            return null;
        }

        string Wait(string argument)
        {
            var text = argument;
            var seconds = 20.0;
            var space = argument.LastIndexOf(' ');
            if (space > 0 && double.TryParse(argument.Substring(space + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out var given))
            {
                text = argument.Substring(0, space).Trim();
                seconds = given;
            }
            if (text.Length > 1 && text.StartsWith("\"") && text.EndsWith("\""))
            {
                text = text.Substring(1, text.Length - 2);
            }
            if (text.Length == 0)
            {
                return Error("usage: wait <text> [seconds]");
            }
            var deadline = Environment.TickCount64 + (long)(seconds * 1000);
            while (true)
            {
                if (OnUi(() => Render(false), out var screen) && screen.Contains(text, StringComparison.Ordinal))
                {
                    return SettleAndShow();
                }
                if (Environment.TickCount64 >= deadline)
                {
                    waitFailed = true;
                    return Error("\"" + text + "\" did not show within " + seconds.ToString(CultureInfo.InvariantCulture) + " s") + Show();
                }
                Thread.Sleep(100);
            }
        }

        string Push(string argument)
        {
            var data = new OrderedDictionary<string, string>();
            foreach (var pair in argument.Split(';').Where(p => p.Trim().Length > 0))
            {
                if (!Split(pair, out var key, out var value))
                {
                    return Error("usage: push key=value;key=value;...");
                }
                data[key] = value;
            }
            return ToService(service => service.OnMessageReceived(new RemoteMessage(data)));
        }

        string Token(string token)
        {
            if (token.Length == 0)
            {
                return Error("usage: token <token>");
            }
            return ToService(service => service.OnNewToken(token));
        }

        // Firebase calls the app's service on a background thread.
        string ToService(Action<FirebaseMessagingService> call)
        {
            var service = Phone.PushService;
            if (service == null)
            {
                return Error("the app has no FirebaseMessagingService");
            }
            var thread = new Thread(() => BackgroundContext.Instance.Run(() => call(service)))
            {
                IsBackground = true,
                Name = "push service"
            };
            thread.Start();
            thread.Join(SettleLimit);
            return SettleAndShow();
        }
    }
}
