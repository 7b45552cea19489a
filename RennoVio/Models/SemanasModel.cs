/*
 * Week records read from JSON, and a wrapper that lists their display labels. Each label states
 * the week number and its start and end dates.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RennoVio.Models
{
    public class SemanasMostrarModel
    {

        [JsonProperty("SemanasMostrar")]
        public List<SemanasModel> SemanasMostrar { get; set; }

        /// <summary>
        /// Rebuilt on every read from SemanasMostrar, one label per week in the same order; it is
        /// also written out under this key when serialized.
        /// </summary>
        [JsonProperty("ListaSemanasString")]
        public List<string> ListaSemanasString { get
            {
                List<string> lista = new List<string>();

                for (int i = 0; i < SemanasMostrar.Count; i++)
                {
                    lista.Add(SemanasMostrar[i].SemanaMostrar);
                }

                return lista;
            }
        }
    }

    public class SemanasModel 
    {
        [JsonProperty("Id")]
        public int Id { get; set; }

        [JsonProperty("Inicio")]
        public DateTime Inicio { get; set; }

        [JsonProperty("Fin")]
        public DateTime Fin { get; set; }

        [JsonProperty("Numero")]
        public long Numero { get; set; }

        public string SemanaMostrar { get {

                // Short dates follow the current culture, so the date format in the label changes
                // with device settings.
                return "Semana " + Numero.ToString() + " del " + Inicio.ToShortDateString() + " al " + Fin.ToShortDateString();
            } }

    }
}
