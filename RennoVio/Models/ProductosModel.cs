/*
 * Product record mapped from JSON, with getters that shorten long text for display and substitute
 * a placeholder image.
 */
using Newtonsoft.Json;

namespace RennoVio.Models
{
    public class ProductosModel
    {
        [JsonProperty("Id")]
        public long Id { get; set; }

        [JsonProperty("Nombre_Comercial")]
        public string NombreComercial { get; set; }

        [JsonProperty("Ingrediente_Activo")]
        public string IngredienteActivo { get; set; }

        public string NombreComercialParaMostrar {
            get {
                string x = NombreComercial;

                // A name of 60 or more characters keeps its first 59 and gains "...", so a
                // 60-character name comes out at 62.
                if (x.Length >= 60)
                return x.Substring(0, 59)+"...";

                else
                return x;
            } }

        public string IngredienteActivoParaMostrar
        {
            get
            {
                string x = IngredienteActivo;

                // Same rule with a limit of 38: text of 38 or more characters keeps its first 37
                // plus "...".
                if (x.Length >= 38)
                    return x.Substring(0, 37) + "...";

                else
                    return x;
            }
        }

        [JsonProperty("Modo_Aplicacion")]
        public string ModoAplicacion { get; set; }

        [JsonProperty("Tipo")]
        public string Tipo { get; set; }

        [JsonProperty("Medida_Seguridad")]
        public string MedidaSeguridad { get; set; }

        [JsonProperty("Img")]
        public string Img { get; set; }

        public string ImgBueno {
            get {

                // Null or empty Img gives the local placeholder; any other value is returned as
                // is, with no path prefix added.
                if(Img == null || Img == "")
                {
                    return "NoImage.jpg";
                }
                return Img;
            }
        }

        /// <summary>
        /// The JSON key and the property name are both intervaloSeguridad.
        /// </summary>
        [JsonProperty("intervaloSeguridad")]
        public string intervaloSeguridad { get; set; }
    }
}
