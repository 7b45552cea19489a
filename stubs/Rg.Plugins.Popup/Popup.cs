// Stand-in for the Rg.Plugins.Popup package (not served by NuGet here): the members the app uses.
// A pushed popup goes on a stack over the current page: its OnAppearing runs and its animation
// plays; PopAsync plays the closing animation and takes it off. The device stand-in
// (stubs/AndroidDevice) draws the stack and is told of each push through Pushing.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupAnimation
    {
        void Preparing(View content, PopupPage page);
        void Disposing(View content, PopupPage page);
        Task Appearing(View content, PopupPage page);
        Task Disappearing(View content, PopupPage page);
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty AnimationProperty = BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage), null);

        public IPopupAnimation Animation
        {
            get => (IPopupAnimation)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        readonly List<PopupPage> stack = new List<PopupPage>();

        /// <summary>The popups shown, the top one last.</summary>
        public IReadOnlyList<PopupPage> PopupStack => stack;

        /// <summary>Raised before a popup appears, so the platform can host it.</summary>
        public event EventHandler<PopupPage> Pushing;

        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            Pushing?.Invoke(this, page);
            stack.Add(page);
            if (animate)
                page.Animation?.Preparing(page.Content, page);
            page.SendAppearing();
            if (animate && page.Animation != null)
                await page.Animation.Appearing(page.Content, page);
        }

        public async Task PopAsync(bool animate = true)
        {
            if (stack.Count == 0)
                throw new InvalidOperationException("No Page in PopupStack");
            var page = stack[stack.Count - 1];
            if (animate && page.Animation != null)
                await page.Animation.Disappearing(page.Content, page);
            stack.Remove(page);
            page.SendDisappearing();
            if (animate)
                page.Animation?.Disposing(page.Content, page);
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true)
            => PopupNavigation.Instance.PushAsync(page, animate);
    }
}
