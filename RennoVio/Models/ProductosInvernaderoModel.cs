/*
 * Product id and name, mapped to JSON keys of the same names.
 */
using Newtonsoft.Json;

namespace RennoVio.Models
{
    public class ProductosInvernaderoModel
    {

    [JsonProperty("Id")]
    public long Id { get; set; }

    [JsonProperty("Nombre")]
    public string Nombre { get; set; }
    }
}
