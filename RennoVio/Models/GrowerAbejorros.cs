/*
 * Data shapes for growers, their greenhouses, hive introductions, orders and pollination samples,
 * mapped to JSON keys through Newtonsoft attributes. A grower owns a list of greenhouses, and each
 * greenhouse owns its samples, introductions and pollination data. Read-only properties derive
 * display text, counts and the latest sample from those lists. Two greenhouse getters sort the
 * sample list in place, so reading them changes its order. Classes without JsonProperty attributes
 * rely on Newtonsoft matching keys by property name. The two sync types wrap an introduction or a
 * sample list with extra fields or a named key.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RennoVio.Models
{
    /// <summary>
    /// Grower record with contact data, credit days, per-hive cost and per-hive freight cost, plus
    /// its greenhouses and lists of emails, orders and tentative programs.
    /// </summary>
    public class GrowerAbejorros
    {
        [JsonProperty("Contacto")]
        public string Contacto { get; set; }

        [JsonProperty("DiasCredito")]
        public long DiasCredito { get; set; }

        [JsonProperty("Telefono")]
        public string Telefono { get; set; }

        [JsonProperty("CostoColmena")]
        public double CostoColmena { get; set; }

        [JsonProperty("CostFleteColmena")]
        public double CostFleteColmena { get; set; }

        [JsonProperty("Invernaderos")]
        public List<Invernadero> Invernaderos { get; set; }

        [JsonProperty("Id")]
        public long Id { get; set; }

        [JsonProperty("Nombre")]
        public string Nombre { get; set; }

        [JsonProperty("Direccion")]
        public string Direccion { get; set; }

        [JsonProperty("UrlImg")]
        public string UrlImg { get; set; }

        /// <summary>
        /// Image source for display: a fixed local placeholder when UrlImg is null or empty,
        /// otherwise UrlImg appended to a fixed remote images path.
        /// </summary>
        public string IMAGENBUENO { get
            {
                if(string.IsNullOrEmpty(UrlImg))
                {
                    return "NoImage.jpg";
                }

                return "http://api.imagenes.example/Imagenes/" + UrlImg;
            }
        }
        /// <summary>
        /// Greenhouse count as text; a null list gives "0", and so does an empty one.
        /// </summary>
        public string NumeroInvernaderos { get {

                if(Invernaderos== null)
                {
                    return "0";
                }

                return Invernaderos.Count.ToString(); } }
        public bool Seleccionado { get; set; }
        /// <summary>
        /// Emails and Programas have no JsonProperty attribute, so Newtonsoft matches them by
        /// property name.
        /// </summary>
        public List<Email> Emails { get; set; }

        [JsonProperty("Pedidos")]
        public List<PedidosModel> Pedidos { get; set; }

        public List<ProgramaTentativo> Programas { get; set; }

    }

    /// <summary>
    /// Greenhouse with its area in Metros, owning grower and product ids, a start and end date, and
    /// lists of samples, introductions and pollination data.
    /// </summary>
    public class Invernadero
    {
        [JsonProperty("Id")]
        public long Id { get; set; }

        [JsonProperty("Descripcion")]
        public string Descripcion { get; set; }

        [JsonProperty("Metros")]
        public double Metros { get; set; }

        [JsonProperty("Id_Grower")]
        public long Id_Grower { get; set; }

        [JsonProperty("Id_Prod")]
        public long Id_Prod { get; set; }

        /// <summary>
        /// The JSON names Fecha_Alta, Fecha_Inicio and Fecha_Fin differ from the property names, so
        /// the attribute strings alone carry the mapping.
        /// </summary>
        [JsonProperty("Fecha_Alta")]
        public DateTime FechaAlta { get; set; }

        [JsonProperty("Producto")]
        public string Producto { get; set; }

        [JsonProperty("Polinizaciones")]
        public List<Polinizaciones> Polinizaciones { get; set; }

        [JsonProperty("Introducciones")]
        public List<IntroduccionModel> Introducciones { get; set; }

        [JsonProperty("DatosPolinizacion")]
        public List<DatosPolinizacion> DatosPolinizacion { get; set; }
        
        [JsonProperty("Fecha_Inicio")]
        public DateTime FechaInicio { get; set; }

        [JsonProperty("Fecha_Fin")]
        public DateTime FechaFin { get; set; }

        /// <summary>
        /// Count of pollination samples as text, "0" when the list is null.
        /// </summary>
        public string NumerosDeMuestreo { get {

                if(this.Polinizaciones== null)
                {
                    return "0";
                }

                return this.Polinizaciones.Count.ToString(); } }

        public string NumeroDeColmenas
        {
            get
            {

                if (this.Introducciones == null)
                {
                    return "0";
                }

                // Total hives across all introductions: introductions of 4 and 6 hives give "10",
                // and a null or empty list gives "0".
                int NumColmenas = 0;

                foreach (IntroduccionModel i in Introducciones)
                {
                    NumColmenas += i.NumColmenas;
                }

                return NumColmenas.ToString();
            }
        }

        /// <summary>
        /// Percentage of the newest sample by Fecha_Creacion, or 0.0 when there are none.
        /// </summary>
        public double UltimoMuestreo { get
            {

                if(this.Polinizaciones!= null && this.Polinizaciones.Count > 0)
                {
                    // Sorts the shared list newest first in place, so index 0 is the latest sample
                    // and the list keeps this order afterwards.
                    this.Polinizaciones.Sort((a, b) => b.Fecha_Creacion.CompareTo(a.Fecha_Creacion));
                    return this.Polinizaciones[0].Porcentaje;
                }

                return 0.0;
            }
        }
        /// <summary>
        /// Date of the newest sample as "Fecha: " followed by the full month name, day and year in
        /// the current culture; a fixed message is returned when there are no samples.
        /// </summary>
        public string FechaUltimoMuestreo
        {
            get
            {

                if (this.Polinizaciones != null && this.Polinizaciones.Count > 0)
                {
                    // Same in-place newest-first sort as UltimoMuestreo, so either getter leaves
                    // the list in this order.
                    this.Polinizaciones.Sort((a, b) => b.Fecha_Creacion.CompareTo(a.Fecha_Creacion));
                    return "Fecha: " + this.Polinizaciones[0].Fecha_Creacion.ToString("MMMM dd, yyyy");
                }

                return "Fecha: Aún no hay muestreos.";
            }
        }

    }

    /// <summary>
    /// A hive introduction into greenhouse IdInv: hive count, the week it falls in by number and
    /// bounds, and its dates.
    /// </summary>
    public class IntroduccionModel 
    {
        [JsonProperty("Id")]
        public int Id { get; set; }

        [JsonProperty("NumColmenas")]
        public int NumColmenas { get; set; }

        [JsonProperty("InicioSemana")]
        public DateTime InicioSemana { get; set; }

        [JsonProperty("FinSemana")]
        public DateTime FinSemana { get; set; }


        [JsonProperty("FechaIntroduccion")]
        public DateTime FechaIntroduccion { get; set; }


        [JsonProperty("FechaAlta")]
        public DateTime FechaAlta { get; set; }

        [JsonProperty("IdInv")]
        public int IdInv { get; set; }

        [JsonProperty("IdGrower")]
        public int IdGrower { get; set; }

        [JsonProperty("Comentario")]
        public string Comentario { get; set; }

        [JsonProperty("NumSemana")]
        public long NumSemana { get; set; }

        [JsonProperty("IdSemana")]
        public long IdSemana { get; set; }

        /// <summary>
        /// Week label built from NumSemana and the week bounds; ToShortDateString follows the
        /// current culture's short date pattern.
        /// </summary>
        public string SemanaParaMostrar
        {
            get { 

                return "Semana " + NumSemana.ToString() + " del " + InicioSemana.ToShortDateString() + " al " + FinSemana.ToShortDateString();
            }
        }

        /// <summary>
        /// Tipo and FolioIntroduccion have no JsonProperty attribute and are matched by name.
        /// </summary>
        public string Tipo { get; set; }

        public string FolioIntroduccion { get; set; }
    }

    /// <summary>
    /// An order of hives for a grower, tied to a week like IntroduccionModel but without a
    /// greenhouse id.
    /// </summary>
    public class PedidosModel
    {

        [JsonProperty("Id")]
        public int Id { get; set; }

        [JsonProperty("NumColmenas")]
        public int NumColmenas { get; set; }

        [JsonProperty("InicioSemana")]
        public DateTime InicioSemana { get; set; }

        [JsonProperty("FinSemana")]
        public DateTime FinSemana { get; set; }


        [JsonProperty("FechaPedido")]
        public DateTime FechaPedido { get; set; }


        [JsonProperty("IdGrower")]
        public int IdGrower { get; set; }

        [JsonProperty("Comentario")]
        public string Comentario { get; set; }

        [JsonProperty("NumSemana")]
        public long NumSemana { get; set; }

        [JsonProperty("IdSemana")]
        public long IdSemana { get; set; }

        public string SemanaParaMostrar
        {
            get
            {

                return "Semana " + NumSemana.ToString() + " del " + InicioSemana.ToShortDateString() + " al " + FinSemana.ToShortDateString();
            }
        }

        /// <summary>
        /// Same week bounds as SemanaParaMostrar, but without the week number.
        /// </summary>
        public string FechaRequerida
        {
            get
            {
                return "Del " + InicioSemana.ToShortDateString() + " al " + FinSemana.ToShortDateString();
            }
        }

    }

    /// <summary>
    /// One pollination sample for greenhouse Id_Nave; Muestreo is the total that the counts Nivel1
    /// to Nivel3 are divided by.
    /// </summary>
    public class Polinizaciones
    {

        [JsonProperty("Id")]
        public long Id { get; set; }
        [JsonProperty("Id_Usr")]
        public long Id_Usr { get; set; }
        [JsonProperty("Id_Nave")]
        public long Id_Nave { get; set; }
        [JsonProperty("Fecha_Creacion")]
        public DateTime Fecha_Creacion { get; set; }
        [JsonProperty("Folio_Polinizacion")]
        public string Folio_Polinizacion { get; set; }
        [JsonProperty("Revisado")]
        public bool Revisado { get; set; }
        [JsonProperty("TipoPolinizacionId")]
        public long TipoPolinizacionId { get; set; }
        public string TipoPolinizacion { get; set; }
        public int Muestreo { get; set; }
        public int Nivel1 { get; set; }
        public int Nivel2 { get; set; }
        public int Nivel3 { get; set; }
        /// <summary>
        /// Each level is a whole-number percentage of Muestreo. The int division runs before the
        /// decimal cast, so Nivel1 = 1 with Muestreo = 3 gives 33, not 33.33. A Muestreo of zero or
        /// less gives 0.
        /// </summary>
        public decimal Level1 { get { return Muestreo > 0 ? ((decimal)(Nivel1 * 100 / Muestreo)) : 0; } }
        public decimal Level2 { get { return Muestreo > 0 ? ((decimal)(Nivel2 * 100 / Muestreo)) : 0; } }
        public decimal Level3 { get { return Muestreo > 0 ? ((decimal)(Nivel3 * 100 / Muestreo)) : 0; } }
        [JsonProperty("Porcentaje")]
        public double Porcentaje { get; set; }
        [JsonProperty("Comentario")]
        public string Comentario { get; set; }
        [JsonProperty("Imagen")]
        public string Imagen { get; set; }

        /// <summary>
        /// Numeric flag; the field of the same name in HistorialPolinizacion picks a line color
        /// from the values 0, 1 and 2.
        /// </summary>
        public long Offline { get; set; }
    }


    /// <summary>
    /// A named pollination data point with its value, linked to sample Id_Polinizacion; the JSON
    /// keys Nombre, Descripcion and Img feed differently named properties.
    /// </summary>
    public class DatosPolinizacion
    {

        [JsonProperty("Id_Dato_Poli")]
        public long Id_Dato_Poli { get; set; }
        [JsonProperty("Valor")]
        public long Valor { get; set; }
        [JsonProperty("Id_Polinizacion")]
        public long Id_Polinizacion { get; set; }
        [JsonProperty("Id")]
        public long Id { get; set; }
        [JsonProperty("Nombre")]
        public string Nombre_DatoPoli { get; set; }
        [JsonProperty("Descripcion")]
        public string Descripcion_DatoPoli { get; set; }
        [JsonProperty("Img")]
        public string Img_DatoPoli { get; set; }
    }

    /// <summary>
    /// Email contact belonging to grower IdGrower.
    /// </summary>
    public class Email
    {
        public int Id { get; set; }
        public int IdGrower { get; set; }
        public string Nombre { get; set; }
        public string Correo { get; set; }
    }

    /// <summary>
    /// Tentative hive count for a greenhouse and week, carrying the greenhouse name alongside its
    /// id.
    /// </summary>
    public class ProgramaTentativo
    {
        public int Id { get; set; }
        public int NumColmenas { get; set; }
        public DateTime FechaAlta { get; set; }
        public DateTime InicioSemana { get; set; }
        public DateTime FinSemana { get; set; }
        public int IdInv { get; set; }
        public int IdGrower { get; set; }
        public string Comentario { get; set; }
        public int IdSemana { get; set; }
        public int NumSemana { get; set; }
        public string NombreInvernadero { get; set; }
    }

    /// <summary>
    /// Same grower fields as GrowerAbejorros, except that the costs are decimal rather than double
    /// and there are no derived properties or extra lists.
    /// </summary>
    public class GrowerCli
    {

        [JsonProperty("Id")]
        public long Id { get; set; }

        [JsonProperty("Nombre")]
        public string Nombre { get; set; }

        [JsonProperty("Direccion")]
        public string Direccion { get; set; }

        [JsonProperty("UrlImg")]
        public string UrlImg { get; set; }

        [JsonProperty("Contacto")]
        public string Contacto { get; set; }

        [JsonProperty("DiasCredito")]
        public long DiasCredito { get; set; }

        [JsonProperty("Telefono")]
        public string Telefono { get; set; }

        [JsonProperty("CostoColmena")]
        public decimal CostoColmena { get; set; }

        [JsonProperty("CostFleteColmena")]
        public decimal CostFleteColmena { get; set; }

        [JsonProperty("Invernaderos")]
        public List<Invernadero> Invernaderos { get; set; }
    }
    /// <summary>
    /// Flattened row joining grower, greenhouse and sample fields for one sample.
    /// </summary>
    public class HistorialPolinizacion
    {

        //Grower
        public string Contacto { get; set; }

        public string Telefono { get; set; }

        public string Nombre_Empresa { get; set; }

        public string Direccion { get; set; }

        public string UrlImg { get; set; }

        public long Id_Nave { get; set; }


        public string Descripcion { get; set; }

        //Invernadero
        public string Terreno { get; set; }

        public string Producto { get; set; }

        public long Id_Polinizacion { get; set; }

        public string Folio_Polinizacion { get; set; }

        public DateTime Fecha_Creacion { get; set; }

        public string Fecha_Creacion_String
        {
            get
            {
                // Spanish long date, uppercased: weekday, day, then month and year, each preceded
                // by "de". The quoted 'd' keeps that letter literal so it is not read as the day
                // specifier.
                return Fecha_Creacion.ToString("dddd, d 'd'e MMMM 'd'e yyyy", new System.Globalization.CultureInfo("es-ES")).ToUpper();
            }
        }
        public long TipoPolinizacionId { get; set; }

        public string TipoPolinizacion { get; set; }

        public double Porcentaje { get; set; }

        public string Comentario { get; set; }

        public long Offline { get; set; }

        /// <summary>
        /// Line color chosen by Offline: 0, 1 and 2 each have a fixed hex color, and any other
        /// value falls back to white.
        /// </summary>
        public string LineaColor
        {
            get
            {
                switch (Offline)
                {
                    case 1:
                        return "#02bdd6";
                    case 0:
                        return "#71b830";
                    case 2:
                        return "#eeff00";
                    default:
                        return "White";
                }
            }
        }


        public List<DatosPolinizacion> Listadatospolinizacion { get; set; }
    }

    /// <summary>
    /// Wraps one introduction with a string Id, the producer id, and Editar and Eliminar flags.
    /// </summary>
    public class IntroduccionSync
{
    public string Id { get; set; }
    public IntroduccionModel Introduccion { get; set; }

    public int IdProductor { get; set; }

    public bool Editar { get; set; }
    public bool Eliminar { get; set; }
}

/// <summary>
/// Puts a sample list under the JSON key "Polinizaciones".
/// </summary>
public class ObjectSync
{
    [JsonProperty("Polinizaciones")]
    public List<Polinizaciones> ListaPolinizaciones { get; set; }
}
}
