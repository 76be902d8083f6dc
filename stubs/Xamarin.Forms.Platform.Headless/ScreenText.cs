// Headless stand-in for the Xamarin.Forms platform (no drawing): the screen as text. Walks the visible elements
// on screen: page titles, label, span and button texts, list items through their templates, the top popup.
// What a finger can act on is marked <N>, numbered in print order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace Xamarin.Forms.Platform.Headless;

public static partial class HeadlessPlatform
{
    [ThreadStatic] static List<object> _targets; // what the screen being walked marks <N>: element N is _targets[N - 1]
    [ThreadStatic] static int _tapDepth; // above 0 inside a view with a TapGestureRecognizer

    /// <summary>The screen as text, indented by depth: the attached app's MainPage, then the top popup.</summary>
    public static string Describe() => Describe(new List<object>());

    static string Describe(List<object> targets)
    {
        for (int attempt = 0; ; attempt++)
            try
            {
                targets.Clear();
                (_targets, _tapDepth) = (targets, 0);
                var lines = new List<(int Depth, string Text)>();
                Walk((_app ?? Application.Current)?.MainPage, 0, lines);
                Walk(PopupNavigation.Instance.PopupStack.LastOrDefault(), 0, lines);
                return string.Join("\n", lines.Select(l => new string(' ', 2 * l.Depth) + l.Text));
            }
            catch (Exception) when (attempt < 3) { Thread.Sleep(50); } // changed while walked: walk again
    }

    static void Walk(object o, int d, List<(int, string)> lines)
    {
        void Add(string text) { text = text?.Trim(); if (!string.IsNullOrEmpty(text)) lines.Add((d, text)); }
        if (o is VisualElement { IsVisible: false }) return;
        bool tappable = Taps(o).Count > 0;
        bool target = tappable || o is Button or Switch or CheckBox or Picker or TimePicker or CarouselView;
        int start = lines.Count, number = target ? Target(o) - 1 : 0;
        if (tappable) _tapDepth++;
        switch (o)
        {
            case string s: Add(s); break;
            case FlyoutPage f:
                Add(f.IsPresented ? "=== menu (open) ===" : "=== menu ===");
                Walk((f.Flyout as ContentPage)?.Content ?? (object)f.Flyout, d + 1, lines);
                Walk(f.Detail, d, lines);
                break;
            case IPageContainer<Page> container: Walk(container.CurrentPage, d, lines); break; // NavigationPage, TabbedPage
            case ContentPage page:
                Add($"=== {(page is PopupPage ? "popup: " : "")}{Heading(page)} ==={Toolbar(page)}");
                Walk(page.Content, d + 1, lines);
                break;
            case Label label:
                var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                Add(label.TextType == TextType.Html && text != null ? WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", " ")) : text);
                break;
            case Button button: if (!string.IsNullOrEmpty(button.Text)) Add($"[{button.Text}]"); break;
            case Image image when _tapDepth > 0 || image.IsSet(VisualElement.RotationProperty):
                var name = Path.GetFileNameWithoutExtension((image.Source as FileImageSource)?.File) ?? "image";
                Add(image.IsSet(VisualElement.RotationProperty) ? $"[{name} {Math.Round(image.Rotation)}°]" : $"[{name}]");
                break;
            case Picker picker: Add($"{picker.Title}: {(picker.SelectedIndex >= 0 ? picker.Items.ElementAtOrDefault(picker.SelectedIndex) : "-")}"); break;
            case Switch toggle: Add(toggle.IsToggled ? "(on)" : "(off)"); break;
            case CheckBox box: Add(box.IsChecked ? "[x]" : "[ ]"); break;
            case TimePicker time: Add(DateTime.Today.Add(time.Time).ToString(time.Format ?? "t")); break;
            case CarouselView carousel: // the screen shows the item at Position
                var days = Items(carousel.ItemsSource);
                Add($"[carousel {carousel.Position + 1}/{days.Count}]");
                if (carousel.Position >= 0 && carousel.Position < days.Count)
                    Walk(Render(carousel.ItemTemplate, days[carousel.Position], carousel), d + 1, lines);
                break;
            case ItemsView items: // CollectionView
                Walk((items as StructuredItemsView)?.Header as View, d, lines);
                var all = Items(items.ItemsSource);
                all.ForEach(item => Walk(Render(items.ItemTemplate, item, items), d + 1, lines));
                if (all.Count == 0) Walk(items.EmptyView, d, lines);
                Walk((items as StructuredItemsView)?.Footer as View, d, lines);
                break;
            case ListView list:
                Walk(list.Header as View, d, lines);
                var rows = Items(list.ItemsSource);
                for (int row = 0; row < rows.Count; row++)
                {
                    int first = lines.Count, index = Target((list, row)) - 1; // a row is tapped through its ListView
                    Walk(Render(list.ItemTemplate, rows[row], list), d + 1, lines);
                    Mark(lines, first, index);
                }
                Walk(list.Footer as View, d, lines);
                break;
            case ViewCell cell: Walk(cell.View, d, lines); break;
            case ScrollView scroll: Walk(scroll.Content, d, lines); break;
            case ContentView content: Walk(content.Content, d, lines); break; // Frame too
            case StackLayout { Orientation: StackOrientation.Horizontal } stack: Row(stack.Children.ToList(), d, lines); break;
            case Grid grid:
                foreach (var row in grid.Children.ToList().GroupBy(Grid.GetRow).OrderBy(r => r.Key)) Row(row.OrderBy(Grid.GetColumn).ToList(), d, lines);
                break;
            case Layout<View> layout: foreach (var child in layout.Children.ToList()) Walk(child, d, lines); break;
        }
        if (tappable) _tapDepth--;
        if (target) Mark(lines, start, number);
    }

    static int Target(object o) { _targets.Add(o); return _targets.Count; }

    static List<TapGestureRecognizer> Taps(object o) => (o as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() ?? new();

    // Puts <N> before the first line the element gave; an element that gave none is not on screen.
    static void Mark(List<(int Depth, string Text)> lines, int start, int number)
    {
        if (lines.Count > start) lines[start] = (lines[start].Depth, $"<{number + 1}> {lines[start].Text}");
        else _targets.RemoveAt(number); // what it holds gave no line either, so it is the last
    }

    // Views side by side: their texts on one line when they give a few short ones.
    static void Row(List<View> views, int d, List<(int, string)> lines)
    {
        var sub = new List<(int Depth, string Text)>();
        views.ForEach(view => Walk(view, d, sub));
        if (views.Count > 1 && sub.Count > 1 && sub.Count <= 6 && sub.All(l => l.Depth == d && !l.Text.StartsWith("===")))
            lines.Add((d, string.Join("  ", sub.Select(l => l.Text))));
        else lines.AddRange(sub);
    }

    static object Render(DataTemplate template, object item, BindableObject container)
    {
        if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, container);
        if (template == null) return item?.ToString();
        var content = template.CreateContent();
        if (content is BindableObject bindable) bindable.BindingContext = item;
        return content;
    }

    static List<object> Items(IEnumerable source) => source?.Cast<object>().ToList() ?? new List<object>();

    // The title bar: the page's NavigationPage.TitleView texts, else its Title, else its type's name.
    static string Heading(Page page)
    {
        var title = new List<(int, string Text)>();
        Walk(NavigationPage.GetTitleView(page), 0, title);
        var heading = title.Count > 0 ? string.Join(" ", title.Select(t => t.Text)) : page.Title?.Trim();
        return string.IsNullOrEmpty(heading) ? page.GetType().Name : heading;
    }

    static string Toolbar(Page page) => string.Concat(page.ToolbarItems.Select(t =>
        $"  <{Target(t)}> [{(string.IsNullOrEmpty(t.Text) ? Path.GetFileNameWithoutExtension((t.IconImageSource as FileImageSource)?.File) : t.Text)}]"));
}
