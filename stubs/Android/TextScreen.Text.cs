// Stand-in for the Android views of Xamarin.Forms' renderers: draws the top layer of the screen as
// text lines and lets the phone's user tap, type, pick, pull to refresh on what those lines show.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public sealed partial class TextScreen
    {
        // One thing on the screen: a printed line (or none) and what the user can do with it.
        sealed class Node
        {
            public Element Element;
            public string Kind, Name, Line;  // Kind: the line's first word (Label, Entry, Tappable, ...)
            public int Indent;
            public string[] Texts = Array.Empty<string>();
            public Action Activate;          // toolbar item, tab, dialog button
            public View Tap;                 // the element with a TapGestureRecognizer: itself or an ancestor
            public ListView List;            // the row's list
            public int Row = -1;
            public Cell Cell;
            public Element Pullable;         // nearest ListView or RefreshView
        }

        static readonly FieldInfo ScopeNames = typeof(NameScope).GetField("_values", BindingFlags.Instance | BindingFlags.NonPublic);
        List<Node> nodes;
        Dictionary<object, string> names;

        /// <summary>The top layer of the screen as text. Call on the UI thread.</summary>
        public string Render()
        {
            var sb = new StringBuilder();
            foreach (var n in Scan().Where(n => n.Line != null))
                sb.Append(' ', 2 * n.Indent).AppendLine(n.Line.Replace("\r\n", "\n").Replace("\n", "\n" + new string(' ', 2 * n.Indent + 2)));
            return sb.ToString();
        }

        List<Node> Scan()
        {
            nodes = new List<Node>();
            names = new Dictionary<object, string>();
            if (HasQuit) { AddLine(null, 0, "(the app has quit)"); return nodes; }
            if (dialogs.Count > 0)
            {
                var dialog = dialogs[dialogs.Count - 1];
                var alert = dialog as AlertArguments;
                var sheet = dialog as ActionSheetArguments;
                AddLine(null, 0, alert != null ? $"== Alert: {alert.Title} ==" : $"== Action sheet: {sheet?.Title} ==");
                if (!string.IsNullOrEmpty(alert?.Message)) AddLine(null, 0, alert.Message);
                foreach (var (text, choose, note) in DialogButtons(dialog))
                {
                    var n = AddLine(null, 0, $"Button: [{text}]" + (note == null ? "" : $" ({note})"), text);
                    n.Activate = () => { dialogs.Remove(dialog); choose(); };
                }
                return nodes;
            }
            var layers = Layers().ToList();
            if (layers.Count == 0) { AddLine(null, 0, "(no page)"); return nodes; }
            var top = layers[layers.Count - 1];
            var chain = Chain(top);
            var page = chain[chain.Count - 1];
            string layer = IsPopup(top) ? ", popup" : layers.Count > 1 ? ", modal" : "";
            // The title bar shows the page inside the (innermost) NavigationPage, e.g. a TabbedPage.
            var bar = chain.Skip(chain.FindLastIndex(p => p is NavigationPage) + 1).ToList();
            var title = string.IsNullOrEmpty(bar[0].Title) ? "(no title)" : bar[0].Title;
            var types = string.Join(" > ", bar.Select(p => p.GetType().Name));
            AddLine(page, 0, $"== {title} == ({types}{layer}{(page.IsBusy ? ", busy" : "")})");
            foreach (var p in chain) AddFieldNames(p);
            foreach (var p in chain)
            {
                if (p is TabbedPage tabs)
                {
                    AddLine(tabs, 0, "Tabs: " + string.Join(" | ", tabs.Children.Select(t => t == tabs.CurrentPage ? $"*{t.Title}*" : t.Title)));
                    foreach (var tab in tabs.Children)
                        AddLine(tab, 0, null, tab.Title).Activate = () => tabs.CurrentPage = tab;
                }
                foreach (var item in p.ToolbarItems)
                {
                    var icon = item.IconImageSource == null ? "" : " icon " + Source(item.IconImageSource);
                    var n = Add(item, 0, "Toolbar", $"[{item.Text}]{icon}{Disabled(item.IsEnabled)}", item.Text);
                    n.Activate = () =>
                    {
                        if (!item.IsEnabled) throw new ScreenException($"{n.Name ?? item.Text} is disabled");
                        ((IMenuItemController)item).Activate();
                    };
                }
            }
            foreach (var child in ((IElementController)page).LogicalChildren) Walk(child, 0, new Node());
            return nodes;
        }

        Node AddLine(Element e, int indent, string line, params string[] texts)
        {
            var n = new Node { Element = e, Indent = indent, Line = line, Texts = texts, Name = e == null ? null : NameOf(e) };
            nodes.Add(n);
            return n;
        }

        // "Kind name: value", the name being the element's x:Name when it has one.
        Node Add(Element e, int indent, string kind, string value, Node context, params string[] texts)
        {
            var name = NameOf(e);
            var n = AddLine(e, indent, kind + (name == null ? "" : " " + name) + (value == null ? "" : value.Length == 0 ? ":" : ": " + value), texts);
            n.Kind = kind.Split(' ')[0];
            n.Tap = context.Tap; n.List = context.List; n.Row = context.Row;
            n.Cell = context.Cell; n.Pullable = context.Pullable;
            return n;
        }

        Node Add(Element e, int indent, string kind, string value, params string[] texts) =>
            Add(e, indent, kind, value, new Node(), texts);

        void Walk(Element e, int indent, Node c)
        {
            if (e is VisualElement ve && !ve.IsVisible) return;
            AddScopeNames(e);
            c = new Node { Tap = c.Tap, List = c.List, Row = c.Row, Cell = c.Cell, Pullable = c.Pullable };
            bool tappable = e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            if (tappable) c.Tap = (View)e;
            if (e is ListView || e is RefreshView) c.Pullable = e;
            string tap = tappable ? " (tappable)" : "";
            switch (e)
            {
                case Label l:
                    var text = (l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text) ?? "";
                    Add(l, indent, "Label" + tap, text, c, text);
                    return;
                case Button b:
                    Add(b, indent, "Button" + tap, $"[{b.Text}]{Disabled(b.IsEnabled)}", c, b.Text);
                    return;
                case InputView input:
                    var password = (input as Entry)?.IsPassword == true;
                    var shown = password ? new string('•', input.Text?.Length ?? 0) : input.Text;
                    var more = (string.IsNullOrEmpty(input.Placeholder) ? "" : $" (placeholder: {input.Placeholder})")
                        + (password ? " (password)" : "") + (input.IsReadOnly ? " (read-only)" : "") + Disabled(input.IsEnabled);
                    Add(input, indent, e.GetType().Name + tap, $"\"{shown}\"{more}", c, input.Placeholder, password ? null : input.Text);
                    return;
                case Picker p:
                    var selected = p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "";
                    Add(p, indent, "Picker" + tap, $"\"{selected}\" (items: {string.Join(" | ", p.Items)}){Disabled(p.IsEnabled)}", c, p.Title, selected);
                    return;
                case Image img:
                    Add(img, indent, "Image" + tap, Source(img.Source), c);
                    return;
                case ActivityIndicator a:
                    Add(a, indent, "ActivityIndicator", a.IsRunning ? "running" : "stopped", c);
                    return;
                case WebView web:
                    Add(web, indent, "WebView", web.Source is UrlWebViewSource url ? url.Url : web.Source?.GetType().Name, c);
                    return;
                case BoxView _:
                    // A BoxView adds no line and nothing below it is walked, so its colour and
                    // size never show in the text, unlike Android, where its renderer draws it as
                    // a filled rectangle.
                    return;
                case ListView list:
                    WalkList(list, indent, c, tap);
                    return;
                case Layout _:
                    if (tappable) { Add(e, indent, "Tappable", "", c); indent++; }
                    else if (e is RefreshView rv && rv.IsRefreshing) Add(e, indent, "RefreshView", "refreshing", c);
                    break;
                case View view:
                    var custom = view.GetType().GetMethod("ToString", System.Type.EmptyTypes);
                    var value = custom.DeclaringType == typeof(object) || custom.DeclaringType.Assembly == typeof(View).Assembly ? null : view.ToString();
                    Add(view, indent, view.GetType().Name + tap, value, c);
                    break;
            }
            foreach (var child in ((IElementController)e).LogicalChildren.ToList()) Walk(child, indent, c);
        }

        void WalkList(ListView list, int indent, Node c, string tap)
        {
            // The renderer's part: one cell per item, made from the ItemTemplate and bound to the item.
            var cells = list.TemplatedItems;
            Add(list, indent, "List" + tap, $"{cells.Count} rows" + (list.IsRefreshing ? " (refreshing)" : ""), c);
            indent++;
            for (int i = 0; i < cells.Count; i++)
            {
                var cell = cells[i];
                var row = new Node { Tap = c.Tap, List = list, Row = i, Cell = cell, Pullable = c.Pullable };
                AddScopeNames(cell);
                var color = cell is ViewCell view ? Background(view.View) : null;
                Add(cell, indent, $"row {i + 1}", color == null ? "" : $"(background {color})", row, $"row {i + 1}");
                if (cell is ViewCell vc && vc.View != null) Walk(vc.View, indent + 1, row);
            }
        }

        // A row's state often shows only as a colour (e.g. a DataTrigger): the first one set inside it.
        static string Background(Element e)
        {
            if (!(e is VisualElement v) || !v.IsVisible) return null;
            if (v.BackgroundColor != Color.Default && v.BackgroundColor.A > 0) return v.BackgroundColor.ToHex();
            return ((IElementController)e).LogicalChildren.Select(Background).FirstOrDefault(c => c != null);
        }

        static string Disabled(bool enabled) => enabled ? "" : " (disabled)";

        static string Source(ImageSource source)
        {
            switch (source)
            {
                case null: return "(none)";
                case FileImageSource file: return file.File;
                default: return "(" + source.GetType().Name + ")";
            }
        }

        // x:Name: XamlG makes a field per name in the page's class (and its XAML base classes);
        // names inside templates live in the NameScope of the template's root.
        void AddFieldNames(Page page)
        {
            for (var t = page.GetType(); t != null && t.Assembly != typeof(Page).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (f.IsDefined(typeof(GeneratedCodeAttribute)) && f.GetValue(page) is Element el && !names.ContainsKey(el))
                        names[el] = f.Name;
        }

        void AddScopeNames(Element e)
        {
            if (NameScope.GetNameScope(e) is NameScope scope && ScopeNames?.GetValue(scope) is Dictionary<object, string> values)
                foreach (var kv in values)
                    if (!names.ContainsKey(kv.Key)) names[kv.Key] = kv.Value;
        }

        string NameOf(Element e) =>
            names.TryGetValue(e, out var name) ? name : !string.IsNullOrEmpty(e.StyleId) ? e.StyleId : null;

        Node Find(string target, Func<Node, bool> usable, string what)
        {
            target = (target ?? "").Trim();
            var all = Scan();
            var found = all.Where(usable).ToList();
            bool Text(Node n, StringComparison cmp) => n.Texts.Any(t => t != null && string.Equals(t.Trim(), target, cmp));
            var n = found.FirstOrDefault(x => x.Name == target)
                ?? found.FirstOrDefault(x => Text(x, StringComparison.Ordinal))
                ?? found.FirstOrDefault(x => string.Equals(x.Name, target, StringComparison.OrdinalIgnoreCase))
                ?? found.FirstOrDefault(x => Text(x, StringComparison.OrdinalIgnoreCase));
            if (n == null && target.Length > 0)
            {
                var partial = found.Where(x => x.Texts.Any(t => t != null && t.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
                if (partial.Count == 1) n = partial[0];
            }
            // An element without name or text, by its kind as printed: "Entry", "Entry#2" (the 2nd Entry).
            var kind = System.Text.RegularExpressions.Regex.Match(target, @"^(\w+)(?:#(\d+))?$");
            if (n == null && kind.Success)
            {
                var ofKind = all.Where(x => x.Kind == kind.Groups[1].Value).ToList();
                int index = kind.Groups[2].Success ? int.Parse(kind.Groups[2].Value) - 1 : 0;
                if (index < ofKind.Count && usable(ofKind[index])) n = ofKind[index];
            }
            if (n != null) return n;
            RefuseWhileDialog(what);
            var any = all.Any(x => x.Name == target || Text(x, StringComparison.OrdinalIgnoreCase));
            throw new ScreenException(any ? $"'{target}' is on the screen but cannot be used for {what}"
                                          : $"nothing called '{target}' on the screen");
        }

        /// <summary>Taps a button, toolbar item, tab, tappable element, list row, switch or dialog button.</summary>
        public void Tap(string target)
        {
            var n = Find(target, x => x.Activate != null || x.Element is Button || x.Tap != null || x.Row >= 0, "tap");
            if (n.Activate != null) n.Activate();
            else if (n.Element is Button button)
            {
                // A disabled Button makes the tap fail with a ScreenException here, unlike
                // Android, where a disabled button ignores the tap and nothing is raised.
                if (!button.IsEnabled) throw new ScreenException($"{n.Name ?? target} is disabled");
                ((IButtonController)button).SendClicked();
            }
            else if (n.Tap != null)
            {
                foreach (var recognizer in n.Tap.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    recognizer.SendTapped(n.Tap);
            }
            else if (!n.Cell.IsEnabled) throw new ScreenException($"row {n.Row + 1} is disabled");
            else n.List.NotifyRowTapped(0, n.Row, n.Cell); // raises ItemTapped, sets SelectedItem
        }

        /// <summary>Types text into an Entry or Editor (replacing what it held).</summary>
        public void Type(string target, string text)
        {
            var input = (InputView)Find(target, x => x.Element is InputView, "typing").Element;
            // Likewise, a disabled or read-only field throws here instead of just not taking the
            // keyboard's input, as it would on Android.
            if (!input.IsEnabled || input.IsReadOnly) throw new ScreenException($"{target} does not take typing (disabled or read-only)");
            // The whole text is replaced in one assignment, so TextChanged is raised once with the
            // old and the new text, unlike an Android keyboard, where the text changes as the user
            // types.
            input.Text = text;
        }

        /// <summary>Chooses an item of a Picker by its text.</summary>
        public void Pick(string target, string item)
        {
            var picker = (Picker)Find(target, x => x.Element is Picker, "picking").Element;
            if (!picker.IsEnabled) throw new ScreenException($"{target} is disabled");
            int i = picker.Items.IndexOf(item);
            if (i < 0) i = picker.Items.ToList().FindIndex(s => string.Equals(s, item?.Trim(), StringComparison.OrdinalIgnoreCase));
            if (i < 0) throw new ScreenException($"{target} has no item '{item}' (items: {string.Join(" | ", picker.Items)})");
            // No list dialog opens and the item is selected at once, while on Android the Picker's
            // renderer first shows a dialog of its items and sets SelectedIndex only when one is
            // chosen there.
            picker.SelectedIndex = i;
        }

        /// <summary>Pulls a ListView or RefreshView down to refresh it (target: it or anything in it; empty: the first).</summary>
        public void Pull(string target)
        {
            var n = string.IsNullOrWhiteSpace(target)
                ? Scan().FirstOrDefault(x => x.Pullable != null) ?? throw new ScreenException("nothing to pull on this screen")
                : Find(target, x => x.Pullable != null, "pull to refresh");
            if (n.Pullable is ListView list)
            {
                if (!list.IsPullToRefreshEnabled) throw new ScreenException("this list has no pull to refresh");
                if (list.IsRefreshing) throw new ScreenException("the list is already refreshing");
                ((IListViewController)list).SendRefreshing();
                if (!list.IsRefreshing) throw new ScreenException("the list refused to refresh (its RefreshCommand cannot execute)");
            }
            else if (n.Pullable is RefreshView refresh)
            {
                if (!refresh.IsEnabled) throw new ScreenException("this view does not refresh now (disabled)");
                if (refresh.IsRefreshing) throw new ScreenException("already refreshing");
                refresh.IsRefreshing = true;
            }
        }
    }
}
