using AndroidDevice;
using RennoVio.Controls;
using RennoVio.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(MessageAndroid))]
namespace RennoVio.Droid
{
    /// <summary>Shows the message as an Android toast, short or long.</summary>
    public class MessageAndroid : IMessage
    {
        public void LongAlert(string message) => Phone.Toast(message);

        public void ShortAlert(string message) => Phone.Toast(message);
    }
}
