// Stand-in for the Android renderers: shows the Forms app's top page as a numbered text screen and turns commands into
// the input a renderer would send (taps, typing, back, menu, pull-to-refresh, alert answers).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;

namespace Android.StandIn
{
    public static class Screen
    {
        internal static readonly List<object> Dialogs = new List<object>();
        static readonly ConditionalWeakTable<Page, object> hooked = new ConditionalWeakTable<Page, object>();
        static Application app;
        static List<Page> shown = new List<Page>();
        static object printedSnack;

        // Runs one command (empty: none) as the user's input, waits until the app is idle and returns the screen.
        // Commands: tap N, type N TEXT, pull N, back, menu, answer TEXT, snack, pick [FILE], network on|off, job, push.
        public static string Run(string command)
        {
            var error = Phone.Main.Invoke(() =>
            {
                // Unlike Android, where an uncaught exception ends the app, an exception from a
                // command is caught and shown as a crash line.
                try
                {
                    return Execute(command.Trim());
                }
                catch (Exception e)
                {
                    return "crash: " + e.GetType().Name + ": " + e.Message;
                }
            });
            Phone.WaitIdle();
            return Phone.Main.Invoke(() => (error == null ? "" : "! " + error + "\n") + Print());
        }

        internal static void Open(object dialog) => Phone.Main.Post(() => Dialogs.Add(dialog));

        internal static Page Top() => app?.MainPage == null ? null : app.NavigationProxy.ModalStack.LastOrDefault() ?? app.MainPage;

        // What a renderer does for a new app: platform-enable every element, track the pages shown, start the app.
        internal static void Start(Application application)
        {
            app = application;
            shown = new List<Page>();
            Dialogs.Clear();
            app.DescendantAdded += (s, e) => Attach(e.Element);
            app.ModalPushed += (s, e) => Sync(e.Modal);
            app.ModalPopped += (s, e) => Sync(null);
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    Sync(app.MainPage);
                }
            };
            Sync(app);
        }

        static void Attach(Element element)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
            }
            if (element is Page page && !hooked.TryGetValue(page, out _))
            {
                hooked.Add(page, null);
                page.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName is "CurrentPage" or "Detail" or "Flyout" or "IsPresented")
                    {
                        Sync(null);
                    }
                };
            }
        }

        // Forms core sends no Appearing/Disappearing: pages that left the screen disappear, new ones appear.
        static void Sync(Element added)
        {
            if (added != null)
            {
                Attach(added);
                foreach (var element in ((IElementController)added).Descendants())
                {
                    Attach(element);
                }
            }
            var now = new List<Page>();
            Collect(Top(), now);
            var gone = shown.Except(now).Reverse().ToList();
            var come = now.Except(shown).ToList();
            shown = now;
            gone.ForEach(p => ((IPageController)p).SendDisappearing());
            come.ForEach(p => ((IPageController)p).SendAppearing());
        }

        // The pages on screen: an open menu (flyout) covers its detail page without hiding it.
        static void Collect(Page page, List<Page> pages)
        {
            if (page == null)
            {
                return;
            }
            pages.Add(page);
            if (page is FlyoutPage flyout && flyout.IsPresented)
            {
                Collect(flyout.Flyout, pages);
                Collect(flyout.Detail, pages);
                return;
            }
            Collect(Inner(page), pages);
        }

        static Page Inner(Page page) => page switch
        {
            FlyoutPage flyout => flyout.IsPresented ? flyout.Flyout : flyout.Detail,
            IPageContainer<Page> container => container.CurrentPage,
            _ => null
        };

        static Page Leaf()
        {
            var page = Top();
            while (page != null && Inner(page) != null)
            {
                page = Inner(page);
            }
            return page;
        }

        static string Execute(string command)
        {
            var parts = command.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            var verb = parts.FirstOrDefault() ?? "";
            var rest = command.Substring(verb.Length).Trim();
            Item item = null;
            if (verb is "tap" or "type" or "pull")
            {
                if (Dialogs.Count > 0)
                {
                    return "an alert is open: answer it first";
                }
                var elements = Elements();
                if (parts.Length < 2 || !int.TryParse(parts[1], out var n) || n < 1 || n > elements.Count)
                {
                    return "no element " + parts.ElementAtOrDefault(1);
                }
                item = elements[n - 1];
            }
            switch (verb)
            {
                case "":
                    return null;
                case "tap" when item.Tap != null:
                    item.Tap();
                    return null;
                case "type" when item.Type != null:
                    item.Type(parts.ElementAtOrDefault(2) ?? "");
                    return null;
                case "pull" when item.Pull != null:
                    item.Pull();
                    return null;
                case "tap" or "type" or "pull":
                    return $"cannot {verb} {item.Line}";
                case "back":
                    Phone.Activity.OnBackPressed();
                    return null;
                case "menu":
                    var flyout = Pages().OfType<FlyoutPage>().FirstOrDefault();
                    if (flyout == null)
                    {
                        return "no menu";
                    }
                    Set(flyout, FlyoutPage.IsPresentedProperty, !flyout.IsPresented);
                    return null;
                case "answer":
                    return Answer(rest);
                case "snack":
                    var snack = Phone.Snack;
                    if (snack?.Action == null)
                    {
                        return "no snack bar action";
                    }
                    Phone.Snack = null;
                    snack.Action(snack.View);
                    return null;
                case "pick":
                    return Phone.Pick(rest);
                case "network" when rest is "on" or "off":
                    Phone.SetNetwork(rest == "on");
                    return null;
                case "job":
                    Phone.Jobs.RunAll();
                    return Phone.Jobs.Scheduled.Count == 0 ? "no job scheduled" : null;
                case "push":
                    Phone.Push();
                    return null;
                default:
                    return "unknown command: " + command;
            }
        }

        static string Answer(string button)
        {
            switch (Dialogs.FirstOrDefault())
            {
                case AlertArguments alert when button == alert.Accept || button == alert.Cancel:
                    Dialogs.Remove(alert);
                    alert.SetResult(button == alert.Accept);
                    return null;
                case ActionSheetArguments sheet when sheet.Buttons.Append(sheet.Cancel).Append(sheet.Destruction).Contains(button):
                    Dialogs.Remove(sheet);
                    sheet.SetResult(button);
                    return null;
                case null:
                    return "no alert";
                default:
                    return "no button " + button;
            }
        }

        static IEnumerable<Page> Pages()
        {
            for (var page = Top(); page != null; page = Inner(page))
            {
                yield return page;
            }
        }

        static string Print()
        {
            var text = new StringBuilder();
            var leaf = Leaf();
            text.AppendLine($"--- {leaf?.Title} ---");
            var elements = Elements();
            for (var i = 0; i < elements.Count; i++)
            {
                text.AppendLine($"{i + 1,3} {new string(' ', 2 * elements[i].Depth)}{elements[i].Line}");
            }
            if (Phone.Activity?.ProgressVisible == true)
            {
                text.AppendLine("(network activity)");
            }
            foreach (var dialog in Dialogs)
            {
                text.AppendLine(dialog switch
                {
                    AlertArguments a => $"alert {Q(a.Title)} {Q(a.Message)}" + (a.Accept == null ? "" : $" [{a.Accept}]") + $" [{a.Cancel}]",
                    ActionSheetArguments s => $"choose {Q(s.Title)} " + string.Concat(s.Buttons.Append(s.Destruction).Append(s.Cancel).Where(b => b != null).Select(b => $"[{b}]")),
                    _ => ""
                });
            }
            var snack = Phone.Snack;
            // A snack bar is printed only on the first screen after it is shown, not for a
            // duration; it stays in Phone.Snack for the snack command until it is replaced or run.
            if (snack != null && snack != printedSnack)
            {
                printedSnack = snack;
                text.AppendLine($"snack {Q(snack.Text)}" + (snack.Action == null ? "" : $" [{snack.ActionText}]"));
            }
            if (Phone.PendingIntent != null)
            {
                text.AppendLine($"picker open ({Phone.PendingIntent}): pick FILE, or pick to cancel");
            }
            Phone.TakeNotices().ForEach(n => text.AppendLine(n));
            return text.ToString();
        }

        sealed class Item
        {
            public string Line;
            public int Depth;
            public Action Tap;
            public Action<string> Type;
            public Action Pull;
        }

        // The visible elements of the top page, in screen order, each with what a user can do with it.
        static List<Item> Elements()
        {
            var list = new List<Item>();
            var leaf = Leaf();
            for (Element e = leaf; e is Page page; e = e.Parent)
            {
                foreach (var t in page.ToolbarItems)
                {
                    list.Add(new Item { Line = $"toolbar {Q(t.Text)}{Source(t.IconImageSource)}{Disabled(t)}", Tap = () => { if (t.IsEnabled) ((IMenuItemController)t).Activate(); } });
                }
            }
            if (leaf != null)
            {
                Walk(leaf, list, 0, null);
            }
            return list;
        }

        // Inside a list row (row != null) texts go to the row's line; what can be used gets its own number.
        static void Walk(Element element, List<Item> list, int depth, List<string> row)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            var taps = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            // Every tap recognizer fires on one tap command, even one that needs several taps,
            // where a device would fire it only after that many taps.
            Action tap = taps?.Count > 0 ? () => taps.ForEach(t => t.SendTapped((View)element)) : null;
            void Add(string line, Action action = null, Action<string> type = null) => list.Add(new Item { Line = line, Depth = depth, Tap = action ?? tap, Type = type });
            void Show(string shown)
            {
                row?.Add(shown);
                if (row == null || tap != null)
                {
                    Add(shown);
                }
            }
            switch (element)
            {
                case Label label:
                    Show(Q(label.FormattedText?.ToString() ?? label.Text));
                    return;
                case Image image:
                    Show("image" + Source(image.Source));
                    return;
                case Button button:
                    Add($"button{(string.IsNullOrEmpty(button.Text) ? "" : " " + Q(button.Text))}{Source(button.ImageSource)}{Disabled(button)}", ((IButtonController)button).SendClicked);
                    return;
                case ImageButton button:
                    Add($"button{Source(button.Source)}{Disabled(button)}", ((IButtonController)button).SendClicked);
                    return;
                case Entry entry:
                    Add($"entry {Q(entry.Text)}{Hint(entry.Placeholder)}{Disabled(entry)}", type: entry.IsEnabled ? t => Type(entry, t, ((IEntryController)entry).SendCompleted) : null);
                    return;
                case Editor editor:
                    Add($"editor {Q(editor.Text)}{Hint(editor.Placeholder)}{Disabled(editor)}", type: editor.IsEnabled ? t => Type(editor, t, ((IEditorController)editor).SendCompleted) : null);
                    return;
                case Switch toggle:
                    Add("switch " + (toggle.IsToggled ? "on" : "off"), () => Set(toggle, Switch.IsToggledProperty, !toggle.IsToggled));
                    return;
                case CheckBox box:
                    Add("checkbox " + (box.IsChecked ? "on" : "off"), () => Set(box, CheckBox.IsCheckedProperty, !box.IsChecked));
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        Add("busy");
                    }
                    return;
                case ListView listView:
                    List(listView, list, depth);
                    return;
                case Map map:
                    Add("map" + (map.IsShowingUser ? " (showing user)" : ""));
                    foreach (var pin in map.Pins)
                    {
                        // Pins get no tap action, so tapping one only reports that it cannot be
                        // tapped, where a map on a device lets the user tap a pin.
                        list.Add(new Item { Depth = depth + 1, Line = $"pin {Q(pin.Label)} {Q(pin.Address)} {pin.Position.Latitude}, {pin.Position.Longitude}" });
                    }
                    return;
            }
            if (tap != null)
            {
                Add("tap area");
                depth++;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Walk(child, list, depth, row);
            }
        }

        static void List(ListView listView, List<Item> list, int depth)
        {
            var control = (IListViewController)listView;
            list.Add(new Item
            {
                Depth = depth,
                Line = "list" + (listView.IsRefreshing ? " (refreshing)" : ""),
                Pull = listView.IsPullToRefreshEnabled ? () =>
                {
                    Set(listView, ListView.IsRefreshingProperty, true);
                    control.SendRefreshing();
                } : null
            });
            var items = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
            for (var g = 0; g < items.Count; g++)
            {
                var group = listView.IsGroupingEnabled ? items.GetGroup(g) : null;
                if (group == null)
                {
                    var cell = items[g];
                    var index = g;
                    Cell(cell, "row", () => control.NotifyRowTapped(index, cell), list, depth + 1);
                    continue;
                }
                Cell(group.HeaderContent, "header", null, list, depth + 1);
                for (var i = 0; i < group.Count; i++)
                {
                    var cell = group[i];
                    var (groupIndex, index) = (g, i);
                    Cell(cell, "row", () => control.NotifyRowTapped(groupIndex, index, cell), list, depth + 2);
                }
            }
        }

        static void Cell(Cell cell, string kind, Action tap, List<Item> list, int depth)
        {
            var row = new List<string>();
            var item = new Item { Depth = depth, Tap = tap };
            list.Add(item);
            switch (cell)
            {
                case ImageCell image:
                    row.AddRange(new[] { Q(image.Text), Q(image.Detail), "image" + Source(image.ImageSource) });
                    break;
                case TextCell text:
                    row.AddRange(new[] { Q(text.Text), Q(text.Detail) });
                    break;
                case SwitchCell toggle:
                    row.AddRange(new[] { Q(toggle.Text), toggle.On ? "on" : "off" });
                    item.Tap = () => Set(toggle, SwitchCell.OnProperty, !toggle.On);
                    break;
                case EntryCell entry:
                    row.AddRange(new[] { Q(entry.Label), Q(entry.Text) });
                    item.Type = t =>
                    {
                        Set(entry, EntryCell.TextProperty, t);
                        ((IEntryCellController)entry).SendCompleted();
                    };
                    break;
                case ViewCell view when view.View != null:
                    Walk(view.View, list, depth + 1, row);
                    break;
            }
            item.Line = kind + " " + string.Join(" | ", row.Where(r => r != "\"\""));
            foreach (var action in cell.ContextActions)
            {
                // Context actions are listed beside their row at all times, where Android shows
                // them only after a long press.
                list.Add(new Item { Depth = depth + 1, Line = $"action {Q(action.Text)}{Disabled(action)}", Tap = () => ((IMenuItemController)action).Activate() });
            }
        }

        // Like a keyboard: focus, the new text, the done key, focus gone.
        static void Type(InputView view, string text, Action completed)
        {
            var control = (IElementController)view;
            control.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            Set(view, InputView.TextProperty, text);
            completed();
            control.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        // As a renderer sets values: one-way bindings stay.
        static void Set(Element element, BindableProperty property, object value) => ((IElementController)element).SetValueFromRenderer(property, value);

        static string Q(string text) => "\"" + text?.Replace("\n", "\\n") + "\"";

        static string Hint(string placeholder) => string.IsNullOrEmpty(placeholder) ? "" : $" ({placeholder})";

        static string Disabled(object element) => element is VisualElement v && !v.IsEnabled || element is MenuItem m && !m.IsEnabled ? " (disabled)" : "";

        static string Source(ImageSource source) => source switch
        {
            FileImageSource file => string.IsNullOrEmpty(file.File) ? "" : " " + file.File,
            UriImageSource uri => " " + uri.Uri,
            null => "",
            _ => " " + source.GetType().Name
        };
    }
}
