// Stand-in for Rg.Plugins.Popup's PopupNavigation: keeps the popup stack and tells the platform
// (stubs/Android) through Pushed and Popped, which brings each popup on and off the screen.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page)
        {
            Page = page;
        }

        public PopupPage Page { get; }
    }

    public interface IPopupNavigation
    {
        event EventHandler<PopupNavigationEventArgs> Pushed;
        event EventHandler<PopupNavigationEventArgs> Popped;
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();

        class PopupNavigationImpl : IPopupNavigation
        {
            readonly List<PopupPage> stack = new List<PopupPage>();

            public event EventHandler<PopupNavigationEventArgs> Pushed;
            public event EventHandler<PopupNavigationEventArgs> Popped;

            public IReadOnlyList<PopupPage> PopupStack => stack;

            /// <summary>
            /// The animate argument is ignored and the returned task is already complete, whereas
            /// the real plugin waits for the popup's appearing animation.
            /// </summary>
            public Task PushAsync(PopupPage page, bool animate = true)
            {
                if (stack.Contains(page))
                    throw new InvalidOperationException("The page has already been pushed");
                stack.Add(page);
                Pushed?.Invoke(this, new PopupNavigationEventArgs(page));
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                if (stack.Count == 0)
                    throw new IndexOutOfRangeException("No Page in PopupStack");
                var page = stack[stack.Count - 1];
                stack.RemoveAt(stack.Count - 1);
                Popped?.Invoke(this, new PopupNavigationEventArgs(page));
                return Task.CompletedTask;
            }

            public async Task PopAllAsync(bool animate = true)
            {
                while (stack.Count > 0)
                    await PopAsync(animate);
            }
        }
    }
}
