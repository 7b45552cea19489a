/*
 * Contract for showing a text message as a long or short alert.
 */
namespace RennoVio.Controls
{
    public interface IMessage
    {
        void LongAlert(string message);
        void ShortAlert(string message);
    }
}
