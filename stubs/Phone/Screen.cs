// Stand-in for the platform's renderers: the visible pages, what they show on the screen, and where a touch lands.
using System;
using System.Collections.Generic;
using System.Linq;
using ActionCenter.Views;
using Telerik.XamarinForms.Chart;
using Telerik.XamarinForms.DataControls;
using Xamarin.Forms;

namespace Phone
{
    /// <summary>
    /// Builds the visible page chain from the app's main page, starting at the top modal page if
    /// there is one and following the current page of each navigation or tabbed page, and prints it
    /// to the console as text. Each element becomes a plain string, a bracketed button, an
    /// angle-bracketed entry, an on/off switch, a numbered list row or a chart bar. Tappable
    /// elements are wrapped in brackets, and horizontal stacks and grid rows are joined onto one
    /// line. Walk, Name and Text expose the same shown tree so that elements can be found by
    /// StyleId or text.
    /// </summary>
    public static class Screen
    {
        public static List<Page> VisibleChain()
        {
            var chain = new List<Page>();
            var page = Application.Current?.MainPage;
            if (page == null)
                return chain;
            var modals = page.Navigation.ModalStack;
            if (modals.Count > 0)
                page = modals[modals.Count - 1];
            while (page != null)
            {
                chain.Add(page);
                page = page is NavigationPage nav ? nav.CurrentPage : (page as TabbedPage)?.CurrentPage;
            }
            return chain;
        }

        public static Page Leaf => VisibleChain().LastOrDefault();

        public static List<ToolbarItem> ToolbarItems(List<Page> chain) => chain.SelectMany(p => p.ToolbarItems).ToList();

        public static void Print(List<Page> chain, string webUrl)
        {
            foreach (var page in chain)
            {
                if (page is NavigationPage)
                    continue;
                var title = string.IsNullOrWhiteSpace(page.Title) ? "" : ": " + page.Title.Trim();
                Console.WriteLine($"== {page.GetType().Name}{title}");
                if (page is TabbedPage tabs)
                {
                    Console.WriteLine("tabs: " + string.Join(" | ", tabs.Children.Select(c => c == tabs.CurrentPage ? $"*{c.Title}*" : c.Title)));
                    continue;
                }
                var toolbar = ToolbarItems(chain);
                if (toolbar.Count > 0)
                    Console.WriteLine("toolbar: " + string.Join(" ", toolbar.Select(t => $"[{t.Text}]")));
                if (page is LoginPage && webUrl != null)
                {
                    Console.WriteLine("web: " + webUrl);
                    Console.WriteLine("[Sign in]");
                    continue;
                }
                foreach (var line in Render(page))
                    Console.WriteLine(line);
            }
        }

        public static bool IsShown(Element e) => !(e is VisualElement ve) || ve.IsVisible;

        public static bool IsTappable(Element e) => e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        public static IEnumerable<Element> Children(Element e)
        {
            switch (e)
            {
                case RadListView list:
                    return list.ItemViews.Where(v => v != null).Cast<Element>().Concat(list.SwipeView != null ? new[] { list.SwipeView } : new Element[0]);
                case TableView table:
                    return table.Root.SelectMany(s => s).Cast<Element>();
                case Page _:
                case Layout _:
                    return ((IElementController)e).LogicalChildren;
                default:
                    return new Element[0];
            }
        }

        public static IEnumerable<Element> Walk(Element e)
        {
            if (!IsShown(e))
                yield break;
            yield return e;
            foreach (var child in Children(e).ToList())
            {
                foreach (var d in Walk(child))
                    yield return d;
            }
        }

        public static IEnumerable<Element> WalkScreen() => Leaf == null ? new Element[0] : Walk(Leaf);

        public static string Name(Element e) => e.StyleId;

        public static string Text(Element e)
        {
            switch (e)
            {
                case Label l: return l.Text ?? l.FormattedText?.ToString();
                case Button b: return b.Text;
                case SwitchCell c: return c.Text;
                default: return null;
            }
        }

        private static List<string> Render(Element e)
        {
            var lines = new List<string>();
            if (!IsShown(e))
                return lines;
            switch (e)
            {
                case Label _:
                case Button _:
                    var text = Text(e);
                    if (string.IsNullOrWhiteSpace(text))
                        text = e is Button ? Name(e) : null;
                    if (text != null)
                        lines.Add(e is Button || IsTappable(e) ? $"[{text}]" : text);
                    return lines;
                case Entry entry:
                    lines.Add($"<{entry.Placeholder ?? Name(e)}: {entry.Text}>");
                    return lines;
                case Switch sw:
                    lines.Add(sw.IsToggled ? "(on)" : "(off)");
                    return lines;
                case WebView web:
                    lines.Add("web: " + (web.Source as UrlWebViewSource)?.Url);
                    return lines;
                case RadListView list:
                    RenderList(list, lines);
                    return lines;
                case RadCartesianChart chart:
                    var axis = chart.VerticalAxis as NumericalAxis;
                    lines.Add($"chart{(Name(e) != null ? " " + Name(e) : "")}: axis max {axis?.Maximum}");
                    var n = 0;
                    foreach (var point in chart.Series.SelectMany(s => s.DataPoints))
                        lines.Add($"  bar {++n}. {point.Category}: {point.Value}");
                    return lines;
                case TableView table:
                    foreach (var section in table.Root)
                    {
                        if (!string.IsNullOrWhiteSpace(section.Title))
                            lines.Add($"-- {section.Title} --");
                        foreach (var cell in section)
                            lines.AddRange(Render(cell));
                    }
                    return lines;
                case SwitchCell sc:
                    lines.Add($"({(sc.On ? "on" : "off")}) {sc.Text}");
                    return lines;
            }

            if (e is StackLayout stack && stack.Orientation == StackOrientation.Horizontal)
            {
                lines.AddRange(Join(Children(e).Select(Render).ToList()));
            }
            else if (e is Grid)
            {
                foreach (var row in Children(e).OfType<View>().GroupBy(Grid.GetRow).OrderBy(g => g.Key))
                    lines.AddRange(Join(row.OrderBy(Grid.GetColumn).Select(Render).ToList()));
            }
            else
            {
                foreach (var child in Children(e))
                    lines.AddRange(Render(child));
            }

            if (IsTappable(e) && lines.Count > 0)
            {
                lines[0] = "[" + lines[0];
                lines[lines.Count - 1] += "]";
            }
            return lines;
        }

        private static IEnumerable<string> Join(List<List<string>> parts)
        {
            if (parts.All(p => p.Count <= 1))
            {
                var joined = string.Join(" ", parts.Where(p => p.Count == 1).Select(p => p[0].Trim()));
                return joined.Length > 0 ? new[] { joined } : new string[0];
            }
            return parts.SelectMany(p => p);
        }

        private static void RenderList(RadListView list, List<string> lines)
        {
            lines.Add($"list{(Name(list) != null ? " " + Name(list) : "")}:{(list.ShownItems.Count == 0 ? " (empty)" : "")}");
            var n = 0;
            foreach (var group in list.ShownGroups)
            {
                if (group.Key != null)
                    lines.Add($"  -- {group.Key} --");
                foreach (var item in group.Items)
                {
                    var view = list.ItemViews[n];
                    var text = view != null ? string.Join(" | ", Render(view)) : item?.ToString();
                    lines.Add($"  {++n}. {text}");
                    if (item == list.SwipedItem && list.SwipeView != null)
                        lines.Add("     swiped: " + string.Join(" | ", Render(list.SwipeView)));
                }
            }
        }
    }
}
