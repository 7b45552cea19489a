using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace RennoVio.Animations
{
    /// <summary>
    /// Popup animation of the info popups: the content fades and grows in, and fades and shrinks
    /// out.
    /// </summary>
    public class UserAnimation : IPopupAnimation
    {
        public void Preparing(View content, PopupPage page)
        {
            content.Opacity = 0;
            content.Scale = 0.8;
        }

        public void Disposing(View content, PopupPage page)
        {
            content.Opacity = 1;
            content.Scale = 1;
        }

        public async Task Appearing(View content, PopupPage page)
        {
            await Task.WhenAll(content.FadeTo(1, 250), content.ScaleTo(1, 250, Easing.CubicOut));
        }

        public async Task Disappearing(View content, PopupPage page)
        {
            await Task.WhenAll(content.FadeTo(0, 200), content.ScaleTo(0.8, 200, Easing.CubicIn));
        }
    }
}
