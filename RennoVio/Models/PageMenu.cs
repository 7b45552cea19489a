/*
 * Menu entry pairing a title, detail text, icon and image with a Xamarin.Forms page.
 */
namespace RennoVio.Models
{
    using Xamarin.Forms;
    public class PageMenu
{
    public string MenuTitle { get; set; }

    public string MenuDetail { get; set; }

    public Page Page { get; set; }

    public string ImageUrl { get; set; }

    public string Icon { get; set; }
}
}
