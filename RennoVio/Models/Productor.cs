/*
 * JSON mapping for a user record and its sub-users. FromJson and ToJson share one settings object,
 * so reading and writing treat dates the same way.
 */
namespace RennoVio.Models
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    public class Productor
    {
        [JsonProperty("Administrador")]
        public bool Administrador { get; set; }

        [JsonProperty("Pin")]
        public string Pin { get; set; }

        [JsonProperty("Id")]
        public long Id { get; set; }

        [JsonProperty("Nombre")]
        public string Nombre { get; set; }

        /// <summary>
        /// ApellidoPa and ApellidoMa are typed object, so they accept whatever JSON value arrives:
        /// a string, null or a nested token.
        /// </summary>
        [JsonProperty("ApellidoPa")]
        public object ApellidoPa { get; set; }

        [JsonProperty("ApellidoMa")]
        public object ApellidoMa { get; set; }

        [JsonProperty("Mail")]
        public string Mail { get; set; }

        [JsonProperty("Telefono")]
        public string Telefono { get; set; }

        [JsonProperty("Password")]
        public string Password { get; set; }

        /// <summary>
        /// Usuarios nests further Productor records, read with the same settings.
        /// </summary>
        public List<Productor> Usuarios { get; set; }

        public List<int> IdGrowers { get; set; }

        public bool SuperAdmin { get; set; }


        public static Productor FromJson(string json) => JsonConvert.DeserializeObject<Productor>(json, Converter.Settings);
    }

    public static class Serialize
    {
        public static string ToJson(this Productor self) => JsonConvert.SerializeObject(self, Converter.Settings);
    }

    internal static class Converter
    {
        /// <summary>
        /// Metadata keys such as $id or $type get no special handling, and date-like strings are
        /// not parsed into dates automatically. DateTime values read without an offset are taken as
        /// UTC.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal }
            },
        };
    }
}
