// Stand-in for the Android renderers' drawing: the screen is text. The shown page's title and
// toolbar, each visible control (by x:Name or text), list rows with the texts of their cells,
// and any popups on top.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lottie.Forms;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidDevice
{
    /// <summary>
    /// Turns the shown page into text lines. Draw writes a header with a back marker, a modal flag,
    /// the title and the page's type name, then the toolbar items when the page has a navigation
    /// bar, one line per visible control, and finally each popup on the popup stack with its
    /// controls indented further. Walk goes depth-first through logical children and skips an
    /// invisible element together with everything under it. It enters a list view only when rows is
    /// set. Lines therefore prints each list as a row count followed by the texts of each cell,
    /// gathered by RowTexts through its own walk of the row's view.
    /// </summary>
    static class Screen
    {
        public static IEnumerable<string> Draw(Page page, bool modal)
        {
            if (page == null)
                yield break;
            var nav = page.Parent as NavigationPage;
            bool bar = HasBar(page);
            var back = bar && nav.Navigation.NavigationStack.Count > 1 && NavigationPage.GetHasBackButton(page) ? "< " : "";
            var title = bar && !string.IsNullOrEmpty(page.Title) ? page.Title + " " : "";
            yield return $"=== {back}{(modal ? "modal " : "")}{title}({page.GetType().Name}) ===";
            if (bar && page.ToolbarItems.Count > 0)
                yield return "  toolbar: " + string.Join(" ", page.ToolbarItems.Select(t => "[" + (t.Text ?? (t.IconImageSource as FileImageSource)?.File) + "]"));
            foreach (var line in Lines(page, "  "))
                yield return line;
            foreach (var popup in PopupNavigation.Instance.PopupStack)
            {
                yield return $"  --- popup ({popup.GetType().Name}) ---";
                foreach (var line in Lines(popup, "    "))
                    yield return line;
            }
        }

        /// <summary>Whether the page shows the navigation bar (back arrow, title, toolbar items):
        /// in a NavigationPage that does not hide it.</summary>
        public static bool HasBar(Page page) => page.Parent is NavigationPage && NavigationPage.GetHasNavigationBar(page);

        static IEnumerable<string> Lines(Element root, string indent)
        {
            foreach (var e in Walk(root, false))
            {
                var line = Describe(e);
                if (line != null)
                    yield return indent + line;
                if (e is ListView list)
                {
                    var cells = Cells(list).ToList();
                    yield return $"{indent}list{Name(list)}: {cells.Count} rows";
                    foreach (var cell in cells)
                        yield return indent + "  - " + string.Join(" | ", RowTexts(cell));
                }
            }
        }

        public static string Name(Element e) => string.IsNullOrEmpty(e.StyleId) ? "" : " " + e.StyleId;

        static string Tap(Element e)
        {
            for (; e != null && !(e is Page); e = e.Parent)
                if (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                    return " (tap)";
            return "";
        }

        static string Describe(Element e)
        {
            switch (e)
            {
                case Label l when string.IsNullOrEmpty(LabelText(l)) && string.IsNullOrEmpty(l.StyleId):
                    return null;
                case Label l:
                    return $"label{Name(l)}: {LabelText(l)}{Tap(l)}";
                case Button b:
                    return $"button{Name(b)}: {ButtonText(b)}{(b.IsEnabled ? "" : " (disabled)")}";
                case Picker p:
                    return $"picker{Name(p)}{(p.Title != null ? " (" + p.Title + ")" : "")}: " +
                        string.Join(" | ", p.Items.Select((item, i) => i == p.SelectedIndex ? "*" + item + "*" : item));
                case DatePicker d:
                    return $"date{Name(d)}: {d.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}";
                case Switch s:
                    return $"switch{Name(s)}: {(s.IsToggled ? "on" : "off")}";
                case SearchBar sb:
                    return $"search{Name(sb)}: \"{sb.Text}\"{(string.IsNullOrEmpty(sb.Placeholder) ? "" : " (" + sb.Placeholder + ")")}";
                case InputView input:
                    var text = input is Entry en && en.IsPassword ? new string('•', (input.Text ?? "").Length) : input.Text;
                    return $"{(input is Editor ? "editor" : "entry")}{Name(input)}: \"{text}\"{(string.IsNullOrEmpty(input.Placeholder) ? "" : " (" + input.Placeholder + ")")}";
                case Image i:
                    return $"image{Name(i)}: {(i.Source as FileImageSource)?.File}{Tap(i)}";
                case ActivityIndicator a when a.IsRunning:
                    return $"busy{Name(a)}";
                case AnimationView av when av.IsPlaying:
                    return $"animation{Name(av)}: {av.Animation} playing";
                default:
                    return null;
            }
        }

        static string LabelText(Label l) => l.Text ?? l.FormattedText?.ToString();

        /// <summary>A button's text, or the file of its image when it shows only an image.</summary>
        static string ButtonText(Button b) => string.IsNullOrEmpty(b.Text) ? (b.ImageSource as FileImageSource)?.File : b.Text;

        /// <summary>The visible elements under root in screen order; list rows' contents only when
        /// rows is set.</summary>
        public static IEnumerable<Element> Walk(Element root, bool rows)
        {
            if (root is VisualElement ve && !ve.IsVisible)
                yield break;
            yield return root;
            IEnumerable<Element> children = root is ListView list
                ? (rows ? Cells(list).Select(c => c is ViewCell vc ? (Element)vc.View : c) : Enumerable.Empty<Element>())
                : ((IElementController)root).LogicalChildren;
            foreach (var child in children.Where(c => c != null).ToList())
                foreach (var e in Walk(child, rows))
                    yield return e;
        }

        public static IEnumerable<Cell> Cells(ListView list)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (int i = 0; i < items.Count; i++)
                yield return items[i];
        }

        public static IEnumerable<string> RowTexts(Cell cell)
        {
            switch (cell)
            {
                case TextCell t:
                    return new[] { t.Text, t.Detail }.Where(s => !string.IsNullOrEmpty(s));
                case ViewCell v when v.View != null:
                    return Walk(v.View, true).Select(e => e is Label l ? LabelText(l) : e is Button b ? ButtonText(b) : e is Image i && ShownByData(i, v.View) ? (i.Source as FileImageSource)?.File : null).Where(s => !string.IsNullOrEmpty(s));
                default:
                    return Enumerable.Empty<string>();
            }
        }

        /// <summary>An image the row shows or hides by its data (a tick mark): a person reads it as part of the row.</summary>
        static bool ShownByData(Element e, Element row)
        {
            for (; e != null && e != row.Parent; e = e.Parent)
                if (e.IsSet(VisualElement.IsVisibleProperty))
                    return true;
            return false;
        }

        /// <summary>What a person can read on a control, to find it by.</summary>
        public static IEnumerable<string> Texts(Element e)
        {
            switch (e)
            {
                case Label l: return new[] { LabelText(l) };
                case Button b: return new[] { ButtonText(b) };
                case InputView i: return new[] { i.Text, i.Placeholder };
                case Picker p: return new[] { p.Title, p.SelectedIndex >= 0 ? p.Items[p.SelectedIndex] : null };
                case Image img: return new[] { (img.Source as FileImageSource)?.File };
                default: return Enumerable.Empty<string>();
            }
        }
    }
}
