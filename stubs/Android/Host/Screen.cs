// Stand-in for the Android device's screen and input (there is no display here): what the activity in front shows
// (its window's native views and the Forms pages hosted in them, with the popups shown above them) and the notifications
// shown, printed as text, and the user's acts on it: typing into an entry, tapping a button, menu item, list row or
// notification, pressing a hardware key.
// Every act runs on the host's UI thread and then runs the work it posted.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using FView = Xamarin.Forms.View;

namespace Android.App
{
    public static class Screen
    {
        /// <summary>The popups shown above the activity (Rg.Plugins.Popup's stack, topmost last). The popup library is the
        /// app's, not the host's: it is found by its name once the app has loaded it.</summary>
        public static IReadOnlyList<Page> Popups
        {
            get
            {
                var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("Rg.Plugins.Popup.Services.PopupNavigation")).FirstOrDefault(t => t != null);
                var instance = type?.GetProperty("Instance")?.GetValue(null);
                var stack = instance?.GetType().GetProperty("PopupStack")?.GetValue(instance) as IEnumerable;
                return stack?.Cast<Page>().ToList() ?? new List<Page>();
            }
        }

        /// <summary>The shown screen as text: the activity, then one line per visible element (titles, labels, entries,
        /// buttons, list rows), then each popup above it.</summary>
        public static string Dump()
        {
            var sb = new StringBuilder();
            var activity = ActivityHost.Current;
            if (activity == null)
                return "(no activity)";
            sb.AppendLine("== " + activity.GetType().Name);
            foreach (var item in Items(activity.Window.DecorView).Where(i => i.Line != null))
                sb.AppendLine(item.Line);
            foreach (var popup in Popups)
            {
                sb.AppendLine("== popup " + popup.GetType().Name);
                foreach (var item in Items(popup).Where(i => i.Line != null))
                    sb.AppendLine(item.Line);
            }
            foreach (var item in Notifications())
                sb.AppendLine(item.Line);
            return sb.ToString();
        }

        /// <summary>Types the text into the entry whose placeholder, preceding label or automation id is the key (the
        /// topmost popup first).</summary>
        public static void Type(string key, string text) => Act(() =>
        {
            var item = Find(i => i.Input && i.Keys.Contains(key), "entry " + key);
            if (item.Element is Entry entry)
                entry.Text = text;
            else if (item.Element is Editor editor)
                editor.Text = text;
            else if (item.Element is TimePicker picker)
                picker.Time = TimeSpan.Parse(text);
            else if (item.Element is Picker choice)
                choice.SelectedIndex = Enumerable.Range(0, choice.Items.Count).First(i => choice.Items[i] == text);
            else if (item.Native is Android.Widget.EditText edit)
            {
                // the user taps into the entry before typing
                edit.PerformClick();
                edit.Text = text;
            }
        });

        /// <summary>Taps the button, menu item or list row that shows the text (the topmost popup first; of buttons with the
        /// same text, the first enabled one).</summary>
        public static void Tap(string text) => Act(() => Find(i => i.Tap != null && i.Keys.Contains(text) && !(i.Element is Button b && !b.IsEnabled), text).Tap());

        /// <summary>Draws one stroke with a finger on the touch pad shown (the first native view in a popup, topmost first,
        /// that takes the touch): a Down at the first point, a Move to each next one, an Up at the last.</summary>
        public static void Draw(params (float X, float Y)[] points) => Act(() =>
        {
            var start = points[0];
            var pad = Popups.Reverse().SelectMany(NativeViews).FirstOrDefault(v => v.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, start.X, start.Y, 0)))
                ?? throw new InvalidOperationException("No touch pad on the screen\n" + Dump());
            foreach (var point in points.Skip(1))
                pad.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Move, point.X, point.Y, 0));
            var end = points[points.Length - 1];
            pad.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, end.X, end.Y, 0));
        });

        static IEnumerable<AView> NativeViews(Element element) => element is NativeViewWrapper native ? new[] { native.NativeView }
            : ((IElementController)element).LogicalChildren.ToList().SelectMany(NativeViews);

        /// <summary>Presses and releases a hardware key on the activity in front; Back goes to OnBackPressed.</summary>
        public static void Press(Keycode key) => Act(() =>
        {
            var activity = ActivityHost.Current;
            if (key == Keycode.Back)
            {
                activity.OnBackPressed();
                return;
            }
            activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, key));
            activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, key));
        });

        /// <summary>Types the text as key strokes on the activity in front, one key after the other without a pause, as a
        /// keyboard-wedge scanner does: each character's key (with Shift held for the characters it needs; "\n" is
        /// Enter) goes down and up.</summary>
        public static void TypeKeys(string text) => Act(() =>
        {
            var activity = ActivityHost.Current;
            foreach (char c in text)
            {
                var key = new[] { MetaKeyStates.None, MetaKeyStates.ShiftOn }.SelectMany(meta => Enum.GetValues<Keycode>().Select(code => (code, meta)))
                    .First(k => new KeyEvent(KeyEventActions.Down, k.code).GetUnicodeChar(k.meta) == c);
                activity.DispatchKeyEvent(new KeyEvent(0, 0, KeyEventActions.Down, key.code, 0, key.meta));
                activity.DispatchKeyEvent(new KeyEvent(0, 0, KeyEventActions.Up, key.code, 0, key.meta));
            }
        });

        /// <summary>Runs the UI thread's posted work until the condition holds (background work posts its results here).</summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 60000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (true)
            {
                ActivityHost.RunPending();
                if (condition())
                    return true;
                if (DateTime.UtcNow > end)
                    return false;
                Thread.Sleep(20);
            }
        }

        /// <summary>Waits until the screen shows the text.</summary>
        public static bool WaitForText(string text, int timeoutMs = 60000) => WaitFor(() => Dump().Contains(text), timeoutMs);

        /// <summary>The action runs as the UI thread's work, so what it posts runs after it, as on Android.</summary>
        static void Act(Action action)
        {
            ActivityHost.Post(action);
            ActivityHost.RunPending();
        }

        static Item Find(Func<Item, bool> match, string what)
        {
            var activity = ActivityHost.Current;
            var layers = Popups.Reverse().Select(p => Items(p)).ToList();
            if (activity != null)
                layers.Add(Items(activity.Window.DecorView));
            layers.Add(Notifications());
            foreach (var layer in layers)
            {
                var found = layer.FirstOrDefault(match);
                if (found != null)
                    return found;
            }
            throw new InvalidOperationException("Not on the screen: " + what + "\n" + Dump());
        }

        sealed class Item
        {
            public string Line;
            public List<string> Keys = new List<string>();
            public bool Input;
            public Element Element;
            public AView Native;
            public Action Tap;
        }

        /// <summary>The notifications shown in the device's notification shade; tapping one sends its content intent.</summary>
        static List<Item> Notifications()
        {
            var manager = (NotificationManager)Application.Context.GetSystemService(Android.Content.Context.NotificationService);
            lock (manager.Shown)
                return manager.Shown.Values.Select(n => new Item { Line = "notification: " + n.Title, Keys = { n.Title }, Tap = () => n.ContentIntent?.Send() }).ToList();
        }

        static List<Item> Items(AView root)
        {
            var items = new List<Item>();
            WalkNative(root, 0, items);
            return items;
        }

        static List<Item> Items(Element root)
        {
            var items = new List<Item>();
            WalkForms(root, 0, items, null);
            return items;
        }

        static void WalkNative(AView view, int depth, List<Item> items)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
                return;
            string pad = new string(' ', depth * 2);
            if (view is FormsPageContainer page)
            {
                WalkForms(page.Page, depth, items, null);
                return;
            }
            if (view is FormsViewContainer container)
            {
                WalkForms(container.Element, depth, items, null);
                return;
            }
            if (view is Android.Widget.AdapterView list)
            {
                for (int i = 0; i < list.ChildCount; i++)
                {
                    int position = i;
                    var row = list.GetChildAt(i);
                    var texts = NativeTexts(row).ToList();
                    // a view in the row with its own click handler (a group header, a tile) takes the tap on its text
                    foreach (var text in TextViews(row))
                    {
                        AView target = text;
                        while (target != row && !target.HasOnClickListeners && target.Parent is AView parent)
                            target = parent;
                        if (target.HasOnClickListeners)
                            items.Add(new Item { Keys = { text.Text }, Native = target, Tap = () => target.PerformClick() });
                    }
                    // a row of a list that listens for no item clicks takes no tap (its text is tapped on another view)
                    var item = new Item { Line = pad + "row: " + string.Join(" | ", texts), Native = row, Tap = list.TakesItemClicks ? () => list.PerformItemClick(row, position, position) : null };
                    item.Keys.AddRange(texts);
                    items.Add(item);
                    // a row whose edit is being saved shows its progress bar
                    if (ShowsProgress(row))
                        items.Add(new Item { Line = pad + "  updating" });
                    // a button in the row that shows only an image is shown and tapped by the row's first text and its id's name
                    foreach (var button in ImageButtons(row))
                    {
                        string key = texts.FirstOrDefault() + " " + Android.Content.Res.ResourceTable.NameOf(button.Id)?.Split('/').Last();
                        items.Add(new Item { Line = pad + "  button: " + key, Keys = { key }, Native = button, Tap = () => button.PerformClick() });
                        // an image button that shows a picture (not an icon) shows its size
                        if (button is Android.Widget.ImageView image && image.Drawable is Android.Graphics.Drawables.BitmapDrawable picture)
                            items.Add(new Item { Line = pad + "    image: " + picture.IntrinsicWidth + "x" + picture.IntrinsicHeight });
                    }
                }
                return;
            }
            if (view is Android.Widget.EditText edit)
            {
                var item = new Item { Line = pad + "entry: [" + edit.Text + "]", Input = true, Native = edit };
                // a native entry is typed into by the label before it, as a Forms entry is
                item.Keys.Add(LastLabel(items));
                items.Add(item);
            }
            else if (view is Android.Widget.TextView text)
            {
                if (!string.IsNullOrEmpty(text.Text))
                {
                    bool button = view is Android.Widget.Button || view.Clickable;
                    var item = new Item { Line = pad + (button ? "button: " : "label: ") + text.Text, Native = view };
                    item.Keys.Add(text.Text);
                    if (button)
                        item.Tap = () => view.PerformClick();
                    items.Add(item);
                }
            }
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    WalkNative(group.GetChildAt(i), depth + 1, items);
        }

        static IEnumerable<AView> ImageButtons(AView view)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
                yield break;
            if (view.HasOnClickListeners && !TextViews(view).Any())
                yield return view;
            else if (view is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++)
                    foreach (var b in ImageButtons(g.GetChildAt(i)))
                        yield return b;
        }

        static bool ShowsProgress(AView view) => view != null && view.Visibility == ViewStates.Visible
            && (view is Android.Widget.ProgressBar || view is ViewGroup g && Enumerable.Range(0, g.ChildCount).Any(i => ShowsProgress(g.GetChildAt(i))));

        static IEnumerable<string> NativeTexts(AView view) => TextViews(view).Select(t => t.Text);

        static IEnumerable<Android.Widget.TextView> TextViews(AView view)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
                yield break;
            if (view is Android.Widget.TextView t && !string.IsNullOrEmpty(t.Text))
                yield return t;
            if (view is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++)
                    foreach (var s in TextViews(g.GetChildAt(i)))
                        yield return s;
        }

        static void WalkForms(Element element, int depth, List<Item> items, Action inheritedTap)
        {
            if (element == null || (element is VisualElement ve && !ve.IsVisible))
                return;
            string pad = new string(' ', depth * 2);
            Action tap = inheritedTap;
            if (element is FView v)
            {
                var recognizer = v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (recognizer != null)
                    tap = () => recognizer.SendTapped(v);
            }
            switch (element)
            {
                case NavigationPage nav:
                    WalkForms(nav.CurrentPage, depth, items, null);
                    return;
                case Page page:
                    if (!string.IsNullOrEmpty(page.Title))
                        items.Add(new Item { Line = pad + "title: " + page.Title, Keys = { page.Title } });
                    foreach (var toolbarItem in page.ToolbarItems)
                    {
                        var menu = toolbarItem;
                        items.Add(new Item { Line = pad + "menu: " + menu.Text, Keys = { menu.Text }, Element = menu, Tap = () => ((IMenuItemController)menu).Activate() });
                    }
                    break;
                case Label label:
                    string text = label.Text ?? label.FormattedText?.ToString();
                    if (!string.IsNullOrEmpty(text))
                        items.Add(new Item { Line = pad + (tap != null ? "button: " : "label: ") + text, Keys = { text }, Element = label, Tap = tap });
                    return;
                case Image image:
                    // an icon that tells a state (the title bar's offline sign) is shown by its automation id, a picture the
                    // app keeps in its folder (the server's logo, by its full path) by its file's name
                    string file = (image.Source as FileImageSource)?.File;
                    if (!string.IsNullOrEmpty(image.AutomationId))
                        items.Add(new Item { Line = pad + "image: " + image.AutomationId, Keys = { image.AutomationId }, Element = image });
                    else if (file != null && System.IO.Path.IsPathRooted(file))
                        items.Add(new Item { Line = pad + "image: " + System.IO.Path.GetFileName(file), Element = image });
                    return;
                case Entry entry:
                    var entryItem = new Item { Line = pad + "entry " + (entry.Placeholder ?? LastLabel(items)) + ": [" + (entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "***" : entry.Text) + "]" + (entry.IsEnabled ? "" : " (disabled)"), Input = entry.IsEnabled, Element = entry };
                    entryItem.Keys.AddRange(new[] { entry.Placeholder, LastLabel(items), entry.AutomationId }.Where(k => k != null));
                    items.Add(entryItem);
                    return;
                case Editor editor:
                    var editorItem = new Item { Line = pad + "editor " + LastLabel(items) + ": [" + editor.Text + "]", Input = editor.IsEnabled, Element = editor };
                    editorItem.Keys.AddRange(new[] { editor.Placeholder, LastLabel(items), editor.AutomationId }.Where(k => k != null));
                    items.Add(editorItem);
                    return;
                case Button button:
                    if (!IsOverlay(button))
                    {
                        items.Add(new Item { Line = pad + "button: " + button.Text, Keys = { button.Text }, Element = button, Tap = () => { if (button.IsEnabled) button.SendClicked(); } });
                        // a background colour the code set (a theme's) shows under the button
                        if (button.BackgroundColor != Color.Default)
                            items.Add(new Item { Line = pad + "  colour: " + button.BackgroundColor.ToHex() });
                    }
                    else
                        tap = () => { if (button.IsEnabled) button.SendClicked(); };
                    break;
                case ImageButton image:
                    // an image button is known by its automation id or its image's file name
                    string name = image.AutomationId ?? System.IO.Path.GetFileNameWithoutExtension((image.Source as FileImageSource)?.File ?? "image");
                    items.Add(new Item { Line = pad + "button: " + name, Keys = { name }, Element = image, Tap = () => { if (image.IsEnabled) ((IButtonController)image).SendClicked(); } });
                    return;
                case TimePicker picker:
                    // the time picker opens the platform's time dialog: typing "hh:mm" sets it
                    var timeItem = new Item { Line = pad + "time " + LastLabel(items) + ": [" + picker.Time.ToString(@"hh\:mm") + "]", Input = picker.IsEnabled, Element = picker };
                    timeItem.Keys.AddRange(new[] { "time", LastLabel(items) });
                    items.Add(timeItem);
                    return;
                case RadioButton radio:
                    string content = radio.Content?.ToString();
                    items.Add(new Item { Line = pad + "radio " + content + ": " + (radio.IsChecked ? "on" : "off"), Keys = { content }, Element = radio, Tap = () => { if (radio.IsEnabled) radio.IsChecked = true; } });
                    return;
                case Picker choice:
                    // a picker opens the platform's list: typing one of its items' texts selects it
                    var choiceItem = new Item { Line = pad + "picker " + LastLabel(items) + ": [" + (choice.SelectedIndex >= 0 ? choice.Items[choice.SelectedIndex] : "") + "] (" + string.Join(", ", choice.Items) + ")", Input = choice.IsEnabled, Element = choice };
                    choiceItem.Keys.AddRange(new[] { "picker", LastLabel(items) });
                    items.Add(choiceItem);
                    return;
                case Switch sw:
                    items.Add(new Item { Line = pad + "switch " + LastLabel(items) + ": " + (sw.IsToggled ? "on" : "off"), Keys = { LastLabel(items) }, Element = sw, Tap = () => sw.IsToggled = !sw.IsToggled });
                    return;
                case ListView list:
                    WalkList(list, depth, items);
                    return;
                case NativeViewWrapper native:
                    WalkNative(native.NativeView, depth, items);
                    return;
            }
            var children = ((IElementController)element).LogicalChildren;
            // a button overlaid on content (a custom button) makes the content beside it tappable
            var overlay = children.OfType<Button>().FirstOrDefault(b => IsOverlay(b) && b.IsVisible);
            Action childTap = overlay != null ? () => { if (overlay.IsEnabled) overlay.SendClicked(); } : tap;
            int before = items.Count;
            foreach (var child in children.ToList())
                WalkForms(child, depth + 1, items, childTap);
            // a button that shows only an icon (no text under it) is shown and tapped by its automation id
            if (overlay != null && !string.IsNullOrEmpty(overlay.AutomationId) && !items.Skip(before).Any(i => i.Tap != null))
                items.Add(new Item { Line = pad + "button: " + overlay.AutomationId, Keys = { overlay.AutomationId }, Element = overlay, Tap = childTap });
        }

        static void WalkList(ListView list, int depth, List<Item> items)
        {
            string pad = new string(' ', depth * 2);
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            int index = 0;
            foreach (Cell cell in cells.ToList())
            {
                var rowItems = new List<Item>();
                if (cell is TextCell textCell)
                    rowItems.Add(new Item { Line = textCell.Text, Keys = { textCell.Text } });
                else if (cell is ViewCell viewCell)
                    WalkForms(viewCell.View, 0, rowItems, null);
                // a view in the cell with its own tap (a button over the cell) takes the tap on its text, as on the native rows
                foreach (var inner in rowItems.Where(i => i.Tap != null))
                    items.Add(new Item { Keys = inner.Keys, Element = inner.Element, Tap = inner.Tap });
                var texts = rowItems.SelectMany(i => i.Keys).Where(k => !string.IsNullOrEmpty(k)).Distinct().ToList();
                var row = new Item { Line = pad + "row: " + string.Join(" | ", texts), Element = cell };
                row.Keys.AddRange(texts);
                int position = index++;
                var tapped = cell;
                row.Tap = () => list.NotifyRowTapped(position, tapped);
                // or on "<row's first text>/<its text>", for one that every row shows (an edit icon)
                foreach (var inner in rowItems.Where(i => i.Tap != null))
                    items.Add(new Item { Keys = inner.Keys.Select(k => texts.FirstOrDefault() + "/" + k).ToList(), Element = inner.Element, Tap = inner.Tap });
                items.Add(row);
            }
        }

        /// <summary>A button that shows no text of its own (none, or drawn transparent) over other content.</summary>
        static bool IsOverlay(Button button) => string.IsNullOrEmpty(button.Text) || button.TextColor == Color.Transparent;

        static string LastLabel(List<Item> items)
        {
            var last = items.LastOrDefault(i => i.Line != null && i.Line.TrimStart().StartsWith("label: "));
            return last?.Keys.FirstOrDefault() ?? "";
        }
    }
}
