// Stand-in for the phone's touchscreen and keyboard: one command a line, acting on the shown
// page (or the popup on top of it) the way the Android renderers pass touches and keys to
// Xamarin.Forms. A target is a control's x:Name or visible text (case-insensitive, trimmed).
//   show | tap <target> | type <target> = <text> | clear <target> | search <target>
//   pick <target> = <item> | select [<list> =] <row text> | date <target> = yyyy-MM-dd
//   toggle <target> | answer <button text> | back | wait <seconds> | quit | # comment
// "<target> #n" names the n-th control that the target matches.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace AndroidDevice
{
    public sealed partial class Phone
    {
        /// <summary>A command the phone cannot carry out (no such control...): told, not a crash.</summary>
        sealed class Refused : Exception
        {
            public Refused(string message) : base(message) { }
        }

        void Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                return;
            int space = line.IndexOf(' ');
            string verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            int eq = rest.IndexOf('=');
            string target = eq < 0 ? rest : rest.Substring(0, eq).Trim();
            string value = eq < 0 ? null : rest.Substring(eq + 1).Trim();
            try
            {
                switch (verb)
                {
                    case "show": Draw(); return;
                    case "quit": leaving = true; return;
                    case "wait":
                        if (!double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
                            throw new Refused("wait takes seconds");
                        looper.RunFor(TimeSpan.FromSeconds(seconds));
                        return;
                    case "answer": Answer(rest); return;
                    case "back": Back(); return;
                }
                if (platform.Questions.Count > 0)
                    throw new Refused("a dialog is open: answer it or go back");
                switch (verb)
                {
                    case "tap": Tap(rest); break;
                    case "type": Type(Find<InputView>(target), value ?? ""); break;
                    // Clear sets Text straight to empty without checking IsReadOnly, unlike Type,
                    // so a read-only field is emptied here, while the on-screen keyboard cannot
                    // edit such a field on a real phone.
                    case "clear": Find<InputView>(rest).Text = ""; break;
                    case "search": ((ISearchBarController)Find<SearchBar>(rest)).OnSearchButtonPressed(); break;
                    case "pick": Pick(Find<Picker>(target), value ?? ""); break;
                    case "select": Select(value == null ? null : target, value ?? target); break;
                    case "date": SetDate(Find<DatePicker>(target), value ?? ""); break;
                    case "toggle": var s = Find<Switch>(rest); s.IsToggled = !s.IsToggled; break;
                    default: throw new Refused("unknown command: " + verb);
                }
            }
            catch (Refused refused)
            {
                Print("[device] " + refused.Message);
            }
        }

        void Answer(string text)
        {
            var q = platform.Questions.LastOrDefault() ?? throw new Refused("no dialog is open");
            string answer = text;
            if (q.Buttons != null)
                answer = q.Buttons.FirstOrDefault(b => Same(b, text)) ?? throw new Refused($"the dialog has no button '{text}'");
            platform.Questions.Remove(q);
            if (!q.Answer(answer))
                platform.Questions.Add(q);
        }

        void Back()
        {
            var q = platform.Questions.LastOrDefault();
            if (q != null)
            {
                platform.Questions.Remove(q);
                q.Cancel();
            }
            else if (!platform.Back())
            {
                Print("[device] back leaves the app");
                leaving = true;
            }
        }

        static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

        static bool Has(string a, string b) => a != null && a.IndexOf(b.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>Touches go to the popup on top, else to the shown page.</summary>
        Page TouchRoot => (Page)TopPopup ?? platform.Shown ?? throw new Refused("nothing is on the screen");

        /// <summary>The visible element by x:Name, else by exact text, else by text containing
        /// the target.</summary>
        Element FindAny(string target, Func<Element, bool> wanted)
        {
            var all = Screen.Walk(TouchRoot, true).Where(wanted).ToList();
            if (target.Length == 0)
                return all.FirstOrDefault() ?? throw new Refused("nothing to act on");
            // "<target> #2": the second control the target names.
            int nth = 1, hash = target.LastIndexOf(" #");
            if (hash > 0 && int.TryParse(target.Substring(hash + 2), out nth))
                target = target.Substring(0, hash);
            else
                nth = 1;
            foreach (var matches in new Func<Element, bool>[] {
                e => Same(e.StyleId, target),
                e => Screen.Texts(e).Any(t => Same(t, target)),
                e => Screen.Texts(e).Any(t => Has(t, target)) })
            {
                var found = all.Where(matches).ToList();
                if (found.Count >= nth)
                    return found[nth - 1];
            }
            throw new Refused($"no control '{target}' on the screen");
        }

        T Find<T>(string target) where T : VisualElement
        {
            var found = (T)FindAny(target, e => e is T);
            if (!found.IsEnabled)
                throw new Refused($"'{target}' is disabled");
            return found;
        }

        void Tap(string target)
        {
            if (TopPopup == null && Screen.HasBar(platform.Shown))
            {
                var item = platform.Shown?.ToolbarItems.FirstOrDefault(t => Same(t.Text, target) || Same(t.StyleId, target));
                if (item != null)
                {
                    if (!item.IsEnabled)
                        throw new Refused($"'{target}' is disabled");
                    ((IMenuItemController)item).Activate();
                    return;
                }
            }
            var view = Responder(FindAny(target, e => Responder(e) != null));
            for (Element e = view; e is View v; e = e.Parent)
                if (!v.IsEnabled)
                    throw new Refused($"'{target}' is disabled");
            // A Button gets only SendClicked, which raises Clicked and runs its Command; a real
            // touch through the Android renderer also raises Pressed and Released first, so
            // handlers on those events never run here.
            if (view is Button button)
                ((IButtonController)button).SendClicked();
            else
                view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);
        }

        /// <summary>The button or tap-gesture view that takes a touch on e.</summary>
        static View Responder(Element e)
        {
            for (; e is View view; e = e.Parent)
                if (view is Button || view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                    return view;
            return null;
        }

        /// <summary>The keyboard: one character at a time, the app settling after each. A numeric
        /// keypad (Keyboard.Numeric) takes digits only; MaxLength stops the typing, and so does a dialog opening.</summary>
        void Type(InputView input, string text)
        {
            if (input.IsReadOnly)
                throw new Refused("the field is read-only");
            bool numeric = input.Keyboard == Keyboard.Numeric;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                var current = input.Text ?? "";
                if (current.Length >= input.MaxLength)
                    break;
                if (numeric && !char.IsDigit(c))
                    continue;
                input.Text = current + c;
                looper.RunUntilIdle(() => platform.Questions.Count, IdleTimeout);
                if (looper.Crash != null)
                    break;
                if (platform.Questions.Count > 0)
                {
                    if (i < text.Length - 1)
                        Print($"[device] a dialog opened: \"{text.Substring(i + 1)}\" not typed");
                    break;
                }
            }
        }

        static void Pick(Picker picker, string item)
        {
            var items = picker.Items;
            int i = items.ToList().FindIndex(x => Same(x, item));
            if (i < 0)
                i = items.ToList().FindIndex(x => Has(x, item));
            if (i < 0)
                throw new Refused($"the picker has no item '{item}'");
            picker.SelectedIndex = i;
        }

        static void SetDate(DatePicker picker, string text)
        {
            if (!DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                throw new Refused("a date is yyyy-MM-dd");
            if (date < picker.MinimumDate || date > picker.MaximumDate)
                throw new Refused("the date picker does not offer " + text);
            picker.Date = date;
        }

        void Select(string listTarget, string rowText)
        {
            var lists = listTarget == null
                ? Screen.Walk(TouchRoot, false).OfType<ListView>().ToList()
                : new List<ListView> { Find<ListView>(listTarget) };
            foreach (var list in lists.Where(l => l.IsEnabled))
            {
                var cells = Screen.Cells(list).ToList();
                int i = cells.FindIndex(c => Screen.RowTexts(c).Any(t => Has(t, rowText)));
                if (i >= 0)
                {
                    list.NotifyRowTapped(i, cells[i]);
                    return;
                }
            }
            throw new Refused($"no list row with '{rowText}'");
        }
    }
}
