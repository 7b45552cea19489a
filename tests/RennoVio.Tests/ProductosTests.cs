/*
 * Checks the compatible-products list and the product catalogue through app sessions. It covers
 * search by name or active ingredient, reloading from the back end, the detail page, behaviour
 * without connection, and adding a catalogue product as the super admin. Some tests log in with
 * one run and reuse its properties file so later runs start logged in. Back-end data added between
 * runs shows only after an explicit reload.
 */
using System.Linq;
using ApiServer;
using Xunit;

namespace RennoVio.Tests
{
    public class ProductosTests : IClassFixture<ApiFixture>
    {
        readonly ApiFixture api;
        public ProductosTests(ApiFixture api) { this.api = api; api.Reset(); }

        /// <summary>
        /// Builds a whole script: login with the given PIN and password, then the following steps,
        /// then quit.
        /// </summary>
        static string[] Login(string pin, string pass, params string[] then) =>
            new[] { "type PinTxt = " + pin, "type PasswordTxt = " + pass, "tap btnLogin" }.Concat(then).Append("quit").ToArray();

        /// <summary>
        /// Unlike PolinizacionesTests.After, this keeps everything from the last run of the command
        /// to the end of the transcript. It matches the command as a prefix only.
        /// </summary>
        static string Despues(string pantalla, string comando) => pantalla.Substring(pantalla.LastIndexOf("> " + comando));

        [Fact]
        public void CompatibleProductsSearchRefreshAndDetail()
        {
            var props = api.PropertiesFile();
            AppRun.RunWith(props, Login("2222", "user2"));
            // Added after the login run, so the list opened next shows 5 rows. It shows 6 only
            // once the internet toolbar item reloads it.
            api.Datos.Productos.Add(new ProductoCompatible { Id = 900, Nombre_Comercial = "Kumulus DF", Ingrediente_Activo = "Azufre elemental",
                Tipo = "Fungicida", Medida_Seguridad = "Ventilar 2 horas.", intervaloSeguridad = "12 horas" });
            var pantalla = AppRun.RunWith(props, "tap Compatibilidad de Productos", "type barraBuscar = movento", "select Movento", "back",
                "search barraBuscar", "show", "clear barraBuscar", "type barraBuscar = ABAMEC", "show", "clear barraBuscar",
                "tap toolbariteminternet", "show", "select Kumulus", "back", "quit");
            Assert.Contains("list ListaProductos: 5 rows", pantalla);
            // The filter typed before opening Movento is applied again by the search after coming
            // back.
            Assert.Contains("list ListaProductos: 1 rows\n    - Movento 150 OD | Espirotetramat", Despues(pantalla, "search barraBuscar"));
            // Search also matches the active ingredient regardless of case: ABAMEC finds Vertimec
            // through Abamectina.
            Assert.Contains("list ListaProductos: 1 rows\n    - Vertimec 1.8 EC | Abamectina", Despues(pantalla, "type barraBuscar = ABAMEC"));
            Assert.Contains("list ListaProductos: 6 rows", Despues(pantalla, "tap toolbariteminternet"));
            // The detail page is titled by the active ingredient and lists the trade name, safety
            // measure and safety interval.
            Assert.Contains("=== < Azufre elemental (DetalleProducto) ===\n  label: Kumulus DF", pantalla);
            Assert.Contains("label: Ventilar 2 horas.\n  label: Intervalo de Seguridad\n  label: 12 horas", pantalla);
            Assert.Contains("list ListaProductos: 6 rows", Despues(pantalla, "back"));
        }

        [Fact]
        public void WithoutConnectionSearchFiltersTheStoredListAndNewProductWarnsOnEachSave()
        {
            var props = api.PropertiesFile();
            AppRun.RunWith(props, Login("1111", "admin1"));
            api.Stop();
            try
            {
                // Offline, search filters the stored list with no connection alert, while each of
                // the two saves of a new product warns once.
                var pantalla = AppRun.RunWith(props, "tap Compatibilidad de Productos", "type barraBuscar = movento", "show", "back",
                    "tap lbl5", "tap Nuevo Producto", "type txtProducto = Chayote", "tap Guardar", "answer Aceptar", "tap Guardar", "answer Aceptar", "quit");
                Assert.DoesNotContain("No tienes conexión a internet", pantalla);
                Assert.Contains("list ListaProductos: 1 rows\n    - Movento 150 OD | Espirotetramat", PolinizacionesTests.After(pantalla, "show"));
                // Splitting on the warning gives one more piece than there are warnings, so 2
                // means exactly two warnings.
                Assert.Equal(2, pantalla.Split("Advertencia: No tiene conexión ").Length - 1);
            }
            finally { api.Start(); }
        }

        [Fact]
        public void SuperAdminAddsACatalogueProductListedAsSoonAsItsPageCloses()
        {
            // Saving with no name fails, and saving Tomate fails with its own alert; only
            // Calabacín is added.
            var alta = AppRun.Run(Login("1111", "admin1", "tap lbl5", "type barraBuscar = PEP", "show", "tap Nuevo Producto", "back",
                "search barraBuscar", "show", "clear barraBuscar",
                "tap Nuevo Producto", "tap Guardar", "answer Aceptar", "type txtProducto = Tomate", "tap Guardar", "answer Aceptar",
                "clear txtProducto", "type txtProducto = Calabacín", "tap Guardar", "answer Aceptar", "show"));
            Assert.Contains("list ListaProductos: 1 rows\n    - Pepino | Descripción", Despues(alta, "type barraBuscar = PEP"));
            Assert.Contains("list ListaProductos: 1 rows\n    - Pepino | Descripción", Despues(alta, "search barraBuscar"));
            Assert.Contains("[alert] Advertencia: El nombre es obligatorio.", alta);
            Assert.Contains("[alert] Advertencia: Ha ocurrido un error, favor de intentar más tarde.", alta);
            Assert.Contains("[alert] Aviso: Producto agregado exitosamente", alta);
            Assert.Single(api.Datos.Catalogo, p => p.Nombre == "Calabacín");
            var lista = Despues(alta, "show");
            Assert.Contains("(ProductosPG)", lista);
            // The page after the notice is the products list again, already reloaded with the new
            // entry.
            Assert.Contains("list ListaProductos: 9 rows", lista);
            Assert.Contains("- Calabacín | Descripción", lista);
        }
    }
}
