// Stand-in for RennoVio's REST back end: the records it keeps, shaped as the app's JSON
// (RennoVio/Models) expects them. The whole state is one object saved to a file.
using System.Globalization;

namespace ApiServer
{
    public class Estado
    {
        public int UltimoId { get; set; }
        public List<Usuario> Usuarios { get; set; } = new();
        public List<Grower> Growers { get; set; } = new();
        public List<ProductoCatalogo> Catalogo { get; set; } = new();
        public List<ProductoCompatible> Productos { get; set; } = new();

        public int NuevoId() => ++UltimoId;

        [System.Text.Json.Serialization.JsonIgnore]
        public IEnumerable<Invernadero> Invernaderos => Growers.SelectMany(g => g.Invernaderos);

        public Invernadero Invernadero(long id) => Invernaderos.FirstOrDefault(i => i.Id == id);
    }

    public class Usuario
    {
        public long Id { get; set; }
        public string Nombre { get; set; }
        public string ApellidoPa { get; set; }
        public string ApellidoMa { get; set; }
        public string Mail { get; set; }
        public string Telefono { get; set; }
        public string Pin { get; set; }
        public string Password { get; set; }
        public bool Administrador { get; set; }
        public bool SuperAdmin { get; set; }
        public List<Usuario> Usuarios { get; set; }
        public List<int> IdGrowers { get; set; } = new();
    }

    public class Grower
    {
        public long Id { get; set; }
        public string Nombre { get; set; }
        public string Direccion { get; set; }
        public string UrlImg { get; set; }
        public string Contacto { get; set; }
        public string Telefono { get; set; }
        public long DiasCredito { get; set; }
        public double CostoColmena { get; set; }
        public double CostFleteColmena { get; set; }
        public List<Invernadero> Invernaderos { get; set; } = new();
        public List<Email> Emails { get; set; } = new();
        public List<Pedido> Pedidos { get; set; } = new();
        public List<Programa> Programas { get; set; } = new();
    }

    public class Invernadero
    {
        public long Id { get; set; }
        public string Descripcion { get; set; }
        public double Metros { get; set; }
        public long Id_Grower { get; set; }
        public long Id_Prod { get; set; }
        public DateTime Fecha_Alta { get; set; }
        public string Producto { get; set; }
        public DateTime Fecha_Inicio { get; set; }
        public DateTime Fecha_Fin { get; set; }
        public List<Polinizacion> Polinizaciones { get; set; } = new();
        public List<Introduccion> Introducciones { get; set; } = new();
        public List<object> DatosPolinizacion { get; set; } = new();
    }

    public class Polinizacion
    {
        public long Id { get; set; }
        public long Id_Usr { get; set; }
        public long Id_Nave { get; set; }
        public DateTime Fecha_Creacion { get; set; }
        public string Folio_Polinizacion { get; set; }
        public bool Revisado { get; set; }
        public long TipoPolinizacionId { get; set; }
        public string TipoPolinizacion { get; set; }
        public int Muestreo { get; set; }
        public int Nivel1 { get; set; }
        public int Nivel2 { get; set; }
        public int Nivel3 { get; set; }
        public double Porcentaje { get; set; }
        public string Comentario { get; set; }
        public string Imagen { get; set; }
        public long Offline { get; set; }
    }

    public class Introduccion
    {
        public int Id { get; set; }
        public int NumColmenas { get; set; }
        public DateTime InicioSemana { get; set; }
        public DateTime FinSemana { get; set; }
        public DateTime FechaIntroduccion { get; set; }
        public DateTime FechaAlta { get; set; }
        public int IdInv { get; set; }
        public int IdGrower { get; set; }
        public string Comentario { get; set; }
        public long NumSemana { get; set; }
        public long IdSemana { get; set; }
        public string Tipo { get; set; }
        public string FolioIntroduccion { get; set; }
    }

    /// <summary>A hive order. Requests may send an introduction instead, so IdInv is read too.</summary>
    public class Pedido
    {
        public int Id { get; set; }
        public int NumColmenas { get; set; }
        public DateTime InicioSemana { get; set; }
        public DateTime FinSemana { get; set; }
        public DateTime FechaPedido { get; set; }
        public int IdGrower { get; set; }
        public int IdInv { get; set; }
        public string Comentario { get; set; }
        public long NumSemana { get; set; }
        public long IdSemana { get; set; }
    }

    public class Programa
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

    public class Email
    {
        public int Id { get; set; }
        public int IdGrower { get; set; }
        public string Nombre { get; set; }
        public string Correo { get; set; }
    }

    public class ProductoCatalogo
    {
        public long Id { get; set; }
        public string Nombre { get; set; }
    }

    public class ProductoCompatible
    {
        public long Id { get; set; }
        public string Nombre_Comercial { get; set; }
        public string Ingrediente_Activo { get; set; }
        public string Modo_Aplicacion { get; set; }
        public string Tipo { get; set; }
        public string Medida_Seguridad { get; set; }
        public string Img { get; set; }
        public string intervaloSeguridad { get; set; }
    }

    public class Semana
    {
        public int Id { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime Fin { get; set; }
        public long Numero { get; set; }

        /// <summary>ISO weeks; the Id is year * 100 + week number, e.g. 202651.</summary>
        public static Semana DeId(long id)
        {
            int anio = (int)(id / 100), num = (int)(id % 100);
            if (anio < 1 || anio > 9998 || num < 1 || num > ISOWeek.GetWeeksInYear(anio)) return null;
            var inicio = ISOWeek.ToDateTime(anio, num, DayOfWeek.Monday);
            return new Semana { Id = (int)id, Inicio = inicio, Fin = inicio.AddDays(6), Numero = num };
        }

        public static Semana De(DateTime fecha) => DeId(ISOWeek.GetYear(fecha) * 100L + ISOWeek.GetWeekOfYear(fecha));
    }

    public class ObjetoSync
    {
        public List<Polinizacion> Polinizaciones { get; set; }
    }

    /// <summary>The grower as AgregarAgricultor sends it (GrowerCli).</summary>
    public class GrowerCli
    {
        public long Id { get; set; }
        public string Nombre { get; set; }
        public string Direccion { get; set; }
        public string UrlImg { get; set; }
        public string Contacto { get; set; }
        public long DiasCredito { get; set; }
        public string Telefono { get; set; }
        public double CostoColmena { get; set; }
        public double CostFleteColmena { get; set; }
        public List<Invernadero> Invernaderos { get; set; }
    }
}
