// Stand-in for Xamarin.Forms.Platform.Android's platform and page renderers: keeps track of which
// page is on screen (navigation, modal and popup stacks), sends the pages their Appearing and
// Disappearing, shows alerts and action sheets, and draws the top layer as plain text.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.OS;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>A mistake by the phone's user (nothing to tap, disabled button, ...).</summary>
    public sealed class ScreenException : Exception
    {
        public ScreenException(string message) : base(message) { }
    }

    public sealed partial class TextScreen
    {
        /// <summary>The screen of the last app loaded by LoadApplication.</summary>
        public static TextScreen Current { get; private set; }

        public Application Application { get; }
        public bool HasQuit { get; private set; }
        public bool HasOpenDialog => dialogs.Count > 0;

        readonly List<object> dialogs = new List<object>(); // AlertArguments / ActionSheetArguments, last on top
        readonly HashSet<Page> hooked = new HashSet<Page>();
        readonly List<Page> overlays = new List<Page>();    // modal pages and popups, last on top
        List<Page> shown = new List<Page>();                // the pages that have appeared, outermost first
        readonly UiThread ui = UiThread.Main ?? throw new InvalidOperationException("LoadApplication must run on the phone's UI thread");
        bool syncPosted, detached;

        internal static void Load(Application application)
        {
            Current?.Detach();
            Current = new TextScreen(application);
        }

        TextScreen(Application application)
        {
            Application = application;
            application.PropertyChanged += OnPropertyChanged;
            application.ModalPushed += OnChanged;
            application.ModalPopped += OnChanged;
            PopupNavigation.Instance.Pushed += OnChanged;
            PopupNavigation.Instance.Popped += OnChanged;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => dialogs.Add(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => dialogs.Add(args));
            ui.Post(application.SendStart); // the activity's OnStart, before the first page appears
            OnChanged(null, EventArgs.Empty);
        }

        void Detach()
        {
            detached = true;
            Application.PropertyChanged -= OnPropertyChanged;
            Application.ModalPushed -= OnChanged;
            Application.ModalPopped -= OnChanged;
            PopupNavigation.Instance.Pushed -= OnChanged;
            PopupNavigation.Instance.Popped -= OnChanged;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            foreach (var page in hooked) page.PropertyChanged -= OnPropertyChanged;
            hooked.Clear();
        }

        internal void Quit()
        {
            HasQuit = true;
            foreach (var page in Enumerable.Reverse(shown)) page.SendDisappearing();
            shown.Clear();
            Detach();
        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MainPage" || e.PropertyName == "CurrentPage")
                OnChanged(sender, e);
        }

        // Like the renderers, react to a change of page after the code that made it has run.
        void OnChanged(object sender, EventArgs e)
        {
            if (syncPosted || detached) return;
            syncPosted = true;
            ui.Post(Sync);
        }

        void Sync()
        {
            syncPosted = false;
            if (detached) return;
            var reachable = new HashSet<Page>();
            foreach (var layer in Layers()) Enable(layer, reachable);
            foreach (var page in hooked.Where(p => !reachable.Contains(p)).ToList())
            {
                page.PropertyChanged -= OnPropertyChanged;
                hooked.Remove(page);
            }
            // Popups (Rg.Plugins.Popup) float above the page, which stays appeared; a modal page hides it.
            var chain = Chain(Layers().LastOrDefault(p => !IsPopup(p)));
            foreach (var popup in PopupNavigation.Instance.PopupStack) chain.AddRange(Chain(popup));
            var old = shown;
            shown = chain;
            foreach (var page in Enumerable.Reverse(old).Where(p => !chain.Contains(p)).ToList())
                Safely(page.SendDisappearing);
            foreach (var page in chain.Where(p => !old.Contains(p)).ToList())
                Safely(page.SendAppearing);
        }

        void Safely(Action action)
        {
            try { action(); }
            catch (Exception e) { ui.UnhandledException?.Invoke(e); }
        }

        // A page and the pages inside it get a "renderer": IsPlatformEnabled lets DisplayAlert through.
        void Enable(Page page, HashSet<Page> reachable)
        {
            if (!reachable.Add(page)) return;
            page.IsPlatformEnabled = true;
            if (hooked.Add(page)) page.PropertyChanged += OnPropertyChanged;
            foreach (var child in ((IElementController)page).LogicalChildren.OfType<Page>())
                Enable(child, reachable);
        }

        /// <summary>Main page, then the modal pages and popups in the order they came: the last one is on top.</summary>
        IEnumerable<Page> Layers()
        {
            var present = Application.NavigationProxy.ModalStack.Concat(PopupNavigation.Instance.PopupStack).ToList();
            overlays.RemoveAll(p => !present.Contains(p));
            overlays.AddRange(present.Where(p => !overlays.Contains(p)));
            return Application.MainPage == null ? overlays.ToList() : Enumerable.Prepend(overlays, Application.MainPage).ToList();
        }

        static bool IsPopup(Page page) => PopupNavigation.Instance.PopupStack.Contains(page);

        /// <summary>The page and the pages it shows inside, down to the one whose content is seen.</summary>
        static List<Page> Chain(Page page)
        {
            var chain = new List<Page>();
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                page = (page as IPageContainer<Page>)?.CurrentPage;
            }
            return chain;
        }

        /// <summary>The page whose content is on top (under an open alert, if any).</summary>
        public Page TopPage => Chain(Layers().LastOrDefault()).LastOrDefault();

        /// <summary>Android's back button.</summary>
        public void Back()
        {
            RefuseWhileDialog("back");
            var top = Layers().LastOrDefault();
            if (top != null && IsPopup(top))
            {
                if (!top.SendBackButtonPressed()) PopupNavigation.Instance.PopAsync();
            }
            else if (top != null && top != Application.MainPage)
            {
                if (!top.SendBackButtonPressed()) Application.NavigationProxy.PopModalAsync();
            }
            else if (Application.MainPage == null || !Application.MainPage.SendBackButtonPressed())
                throw new ScreenException("nothing to go back to (on a phone, back would now close the app)");
        }

        void RefuseWhileDialog(string what)
        {
            if (dialogs.Count == 0) return;
            var buttons = string.Join(" ", DialogButtons(dialogs[dialogs.Count - 1]).Select(b => "[" + b.Text + "]"));
            throw new ScreenException($"{what} refused: a dialog is open, tap one of its buttons {buttons}");
        }

        static IEnumerable<(string Text, Action Choose, string Note)> DialogButtons(object dialog)
        {
            if (dialog is AlertArguments alert)
            {
                if (alert.Accept != null) yield return (alert.Accept, () => alert.SetResult(true), null);
                yield return (alert.Cancel, () => alert.SetResult(false), null);
            }
            else if (dialog is ActionSheetArguments sheet)
            {
                foreach (var button in sheet.Buttons ?? Enumerable.Empty<string>())
                    if (button != null) yield return (button, () => sheet.SetResult(button), null);
                if (sheet.Destruction != null) yield return (sheet.Destruction, () => sheet.SetResult(sheet.Destruction), "destruction");
                if (sheet.Cancel != null) yield return (sheet.Cancel, () => sheet.SetResult(sheet.Cancel), "cancel");
            }
        }
    }
}
