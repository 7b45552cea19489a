/*
 * Plain data: a name, an image and a manifest count.
 */
namespace RennoVio.Models
{
    public class Productoras
    {
        public string Nombre { get; set; }
        public int CountManifiesto { get; set; }
        public string Image { get; set; }
    }
}
