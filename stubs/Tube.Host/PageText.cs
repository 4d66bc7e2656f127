// Stand-in for the screen: writes what a page shows as text, one line per label, button,
// switch or search bar, and one line per list row, as a renderer would draw them.
using System.Collections;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace Tube.Host
{
    public static class PageText
    {
        public static string Render(Page page)
        {
            var text = new StringBuilder();
            text.AppendLine($"== {page.Title} ==");
            Write(page, text);
            return text.ToString();
        }

        static void Write(Element element, StringBuilder text)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;

            switch (element)
            {
                case Label label:
                    text.AppendLine(label.FormattedText?.ToString() ?? label.Text);
                    return;
                case Button button:
                    text.AppendLine($"[{button.Text}]");
                    return;
                case Switch toggle:
                    text.AppendLine(toggle.IsToggled ? "[x]" : "[ ]");
                    return;
                case SearchBar search:
                    text.AppendLine($"[{search.Text ?? search.Placeholder}]");
                    return;
                case ListView list:
                    WriteRows(list, text);
                    return;
            }

            // Elements not matched above write nothing themselves and only their logical children
            // are walked, so images, entries and other views that a renderer would draw leave no
            // text here.
            foreach (var child in ((IElementController)element).LogicalChildren)
                Write(child, text);
        }

        static void WriteRows(ListView list, StringBuilder text)
        {
            if (list.Header is View header)
                Write(header, text);

            foreach (var item in list.ItemsSource ?? new object[0])
            {
                if (!list.IsGroupingEnabled)
                {
                    WriteRow(list.ItemTemplate, item, text);
                    continue;
                }

                WriteRow(list.GroupHeaderTemplate, item, text);
                foreach (var row in (IEnumerable)item)
                    WriteRow(list.ItemTemplate, row, text);
            }

            if (list.Footer is View footer)
                Write(footer, text);
        }

        /// <summary>
        /// A row's visible labels on one line, separated by " | ".
        /// </summary>
        static void WriteRow(DataTemplate template, object item, StringBuilder text)
        {
            var cell = (ViewCell)template.CreateContent();
            cell.BindingContext = item;
            var row = new StringBuilder();
            Write(cell.View, row);
            text.AppendLine("  " + string.Join(" | ", row.ToString().Split('\n').Select(l => l.Trim()).Where(l => l != "")));
        }
    }
}
