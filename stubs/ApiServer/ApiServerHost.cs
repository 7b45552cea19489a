// Stand-in for RennoVio's REST back end (the app's https://api.raldarix.example/, reached through
// RennoVio/Models/Conexion.cs). It serves every endpoint Conexion calls, on 127.0.0.1,
// as the README's "Back end" section describes: payloads arrive in request headers, every write changes the
// data kept in a state file (first seeded from seed.json beside this program), and e-mail is
// written to the output instead of being sent.
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ApiServer
{
    public sealed class ApiServerHost
    {
        static readonly JsonSerializerOptions Json = new()
        {
            PropertyNameCaseInsensitive = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        readonly TextWriter salida;
        WebApplication app;

        public string Url { get; }
        public string StateFile { get; }
        /// <summary>The data being served; requests lock it.</summary>
        public Estado Datos { get; private set; }
        /// <summary>Every e-mail written by POST /StatusPolinizacion, as text.</summary>
        public List<string> Correos { get; } = new();

        ApiServerHost(string url, string stateFile, TextWriter salida)
        {
            Url = url;
            StateFile = Path.GetFullPath(stateFile);
            this.salida = salida ?? TextWriter.Null;
        }

        /// <summary>Loads the state file (or the seed when it does not exist) and starts listening on url.</summary>
        public static ApiServerHost Start(string url, string stateFile, TextWriter salida = null)
        {
            var host = new ApiServerHost(url, stateFile, salida);
            host.Cargar();
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            // Whole lists travel in headers.
            builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestHeadersTotalSize = 1024 * 1024);
            host.app = builder.Build();
            host.Rutas();
            host.app.StartAsync().GetAwaiter().GetResult();
            return host;
        }

        public async Task StopAsync()
        {
            await app.StopAsync();
            await app.DisposeAsync();
        }

        public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

        void Cargar()
        {
            var archivo = File.Exists(StateFile) ? StateFile : Path.Combine(AppContext.BaseDirectory, "seed.json");
            Datos = JsonSerializer.Deserialize<Estado>(File.ReadAllText(archivo), Json);
            var ids = Datos.Usuarios.Select(u => u.Id).Concat(Datos.Catalogo.Select(p => p.Id)).Concat(Datos.Productos.Select(p => p.Id))
                .Concat(Datos.Growers.SelectMany(g => new[] { g.Id }.Concat(g.Emails.Select(e => (long)e.Id)).Concat(g.Pedidos.Select(p => (long)p.Id))
                    .Concat(g.Programas.Select(p => (long)p.Id))))
                .Concat(Datos.Invernaderos.SelectMany(i => new[] { i.Id }.Concat(i.Polinizaciones.Select(p => p.Id)).Concat(i.Introducciones.Select(x => (long)x.Id))));
            Datos.UltimoId = (int)Math.Max(Datos.UltimoId, ids.DefaultIfEmpty(0).Max());
            Guardar();
        }

        /// <summary>Fills the fields the server owns, then writes the state file.</summary>
        void Guardar()
        {
            foreach (var g in Datos.Growers) Completar(g);
            Directory.CreateDirectory(Path.GetDirectoryName(StateFile));
            File.WriteAllText(StateFile + ".tmp", JsonSerializer.Serialize(Datos, Json));
            File.Move(StateFile + ".tmp", StateFile, true);
        }

        void Completar(Grower g)
        {
            g.Invernaderos ??= new(); g.Emails ??= new(); g.Pedidos ??= new(); g.Programas ??= new();
            foreach (var inv in g.Invernaderos)
            {
                inv.Id_Grower = g.Id;
                inv.Descripcion ??= "";
                inv.Polinizaciones ??= new(); inv.Introducciones ??= new(); inv.DatosPolinizacion ??= new();
                foreach (var p in inv.Polinizaciones) p.Id_Nave = inv.Id;
                foreach (var i in inv.Introducciones)
                {
                    i.IdInv = (int)inv.Id;
                    i.IdGrower = (int)g.Id;
                    var s = Semana.De(i.FechaIntroduccion);
                    if (s != null) (i.IdSemana, i.NumSemana, i.InicioSemana, i.FinSemana) = (s.Id, s.Numero, s.Inicio, s.Fin);
                }
            }
            foreach (var e in g.Emails) e.IdGrower = (int)g.Id;
            foreach (var p in g.Pedidos)
            {
                p.IdGrower = (int)g.Id;
                var s = Semana.DeId(p.IdSemana);
                if (s != null) (p.NumSemana, p.InicioSemana, p.FinSemana) = (s.Numero, s.Inicio, s.Fin);
            }
            foreach (var p in g.Programas)
            {
                p.IdGrower = (int)g.Id;
                var s = Semana.DeId(p.IdSemana);
                if (s != null) (p.NumSemana, p.InicioSemana, p.FinSemana) = ((int)s.Numero, s.Inicio, s.Fin);
                p.NombreInvernadero = g.Invernaderos.FirstOrDefault(i => i.Id == p.IdInv)?.Descripcion ?? "Opcional";
            }
        }

        static string H(HttpContext c, string nombre) => c.Request.Headers[nombre].ToString();
        static string Html(HttpContext c, string nombre) => WebUtility.HtmlDecode(H(c, nombre));
        static long Num(HttpContext c, string nombre) => long.TryParse(H(c, nombre), out var v) ? v : 0;
        static T Leer<T>(string json) => JsonSerializer.Deserialize<T>(json, Json) ?? throw new JsonException("sin datos");
        static IResult Ok(object o) => Results.Text(JsonSerializer.Serialize(o, Json), "application/json; charset=utf-8");
        static DateTime Ahora => DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified);

        void Ruta(string metodo, string ruta, Func<HttpContext, IResult> manejador) =>
            app.MapMethods(ruta, new[] { metodo }, (HttpContext c) =>
            {
                lock (Datos)
                {
                    try { return manejador(c); }
                    catch (JsonException e) { return Results.BadRequest(e.Message); }
                }
            });

        Grower GrowerDe(long id) => Datos.Growers.FirstOrDefault(g => g.Id == id);
        Grower GrowerDe(Invernadero inv) => Datos.Growers.First(g => g.Invernaderos.Contains(inv));
        Usuario SuperAdmin(HttpContext c) => Datos.Usuarios.FirstOrDefault(u => u.Id == Num(c, "Id") && u.SuperAdmin);

        /// <summary>The user as the app's Productor; a super admin also gets the other users.</summary>
        Usuario Productor(Usuario u, bool conUsuarios = true) => new()
        {
            Id = u.Id, Nombre = u.Nombre, ApellidoPa = u.ApellidoPa, ApellidoMa = u.ApellidoMa, Mail = u.Mail, Telefono = u.Telefono,
            Pin = u.Pin, Password = u.Password, Administrador = u.Administrador, SuperAdmin = u.SuperAdmin,
            IdGrowers = u.IdGrowers.OrderBy(x => x).ToList(),
            Usuarios = conUsuarios && u.SuperAdmin ? Datos.Usuarios.Where(x => x.Id != u.Id).Select(x => Productor(x, false)).ToList() : new(),
        };

        /// <summary>A super admin works on every grower, any other user on the growers assigned to him.</summary>
        List<Grower> GrowersDe(long idUsuario)
        {
            var u = Datos.Usuarios.FirstOrDefault(x => x.Id == idUsuario);
            if (u == null) return new();
            return Datos.Growers.Where(g => u.SuperAdmin || u.IdGrowers.Contains((int)g.Id)).OrderBy(g => g.Id).ToList();
        }

        List<Semana> Semanas()
        {
            var hoy = DateTime.Today;
            var ids = Enumerable.Range(0, 13).Select(k => (long)Semana.De(hoy.AddDays(7 * k)).Id)
                .Concat(Datos.Growers.SelectMany(g => g.Programas.Select(p => (long)p.IdSemana).Concat(g.Pedidos.Select(p => p.IdSemana))));
            return ids.Distinct().Select(Semana.DeId).Where(s => s != null).OrderBy(s => s.Inicio).ToList();
        }

        void AjustarProducto(Invernadero inv)
        {
            var p = Datos.Catalogo.FirstOrDefault(x => x.Id == inv.Id_Prod) ?? Datos.Catalogo.FirstOrDefault(x => x.Nombre == inv.Producto);
            if (p != null) (inv.Id_Prod, inv.Producto) = (p.Id, p.Nombre);
        }

        void Rutas()
        {
            app.Use(async (c, siguiente) =>
            {
                await siguiente();
                salida.WriteLine($"{DateTime.Now:HH:mm:ss} {c.Request.Method} {c.Request.Path} {c.Response.StatusCode}");
            });

            Ruta("GET", "/checkconnection", c => Results.Text("OK"));

            // --- Users ---
            Ruta("GET", "/UsuarioRaldarix", c =>
            {
                string pin = Html(c, "Pin"), pass = Html(c, "Pass");
                var u = Datos.Usuarios.FirstOrDefault(x => x.Pin == pin && x.Password == pass);
                return u == null ? Results.StatusCode(401) : Ok(Productor(u));
            });
            Ruta("POST", "/UsuarioRaldarix", c => GuardarUsuario(c, Leer<Usuario>(H(c, "NewUser")), true));
            Ruta("PUT", "/UsuarioRaldarix", c => GuardarUsuario(c, Leer<Usuario>(H(c, "User")), false));
            Ruta("DELETE", "/UsuarioRaldarix", c =>
            {
                var actor = SuperAdmin(c);
                if (actor == null) return Results.StatusCode(403);
                if (Datos.Usuarios.RemoveAll(u => u.Id == Num(c, "IdDelete")) == 0) return Results.NotFound();
                Guardar();
                return Ok(Productor(actor));
            });

            // --- Growers, greenhouses and samplings ---
            Ruta("GET", "/SyncAbejorro", c => Ok(GrowersDe(Num(c, "Id"))));
            Ruta("POST", "/SyncAbejorro", c =>
            {
                var guardadas = new List<Polinizacion>();
                foreach (var p in Leer<ObjetoSync>(H(c, "Polinizaciones")).Polinizaciones ?? new())
                {
                    var inv = Datos.Invernadero(p.Id_Nave);
                    // Pending samplings are sent again on the next save: match them by Id, else by folio.
                    var previa = Datos.Invernaderos.SelectMany(i => i.Polinizaciones).FirstOrDefault(x => p.Id > 0 ? x.Id == p.Id
                        : x.Id_Nave == p.Id_Nave && !string.IsNullOrEmpty(p.Folio_Polinizacion) && x.Folio_Polinizacion == p.Folio_Polinizacion);
                    // Skip an unknown greenhouse, or a sampling deleted meanwhile.
                    if (previa == null && (inv == null || p.Id > 0)) continue;
                    if (previa != null)
                    {
                        var casa = Datos.Invernadero(previa.Id_Nave);
                        casa.Polinizaciones.Remove(previa);
                        inv ??= casa;
                    }
                    p.Id = previa?.Id ?? Datos.NuevoId();
                    p.Id_Nave = inv.Id;
                    inv.Polinizaciones.Add(p);
                    guardadas.Add(p);
                }
                Guardar();
                return Ok(guardadas);
            });
            Ruta("DELETE", "/Polinizacion", c =>
            {
                var inv = Datos.Invernaderos.FirstOrDefault(i => i.Polinizaciones.Any(p => p.Id == Num(c, "Id")));
                if (inv == null) return Results.NotFound();
                inv.Polinizaciones.RemoveAll(p => p.Id == Num(c, "Id"));
                Guardar();
                return Results.Ok();
            });
            Ruta("POST", "/Invernadero", GuardarInvernaderos);
            Ruta("PUT", "/Invernadero", GuardarInvernaderos);
            Ruta("DELETE", "/Invernadero", c =>
            {
                var inv = Datos.Invernadero(Num(c, "Id"));
                if (inv == null) return Results.NotFound();
                var g = GrowerDe(inv);
                g.Invernaderos.Remove(inv);
                g.Programas.RemoveAll(p => p.IdInv == inv.Id);
                Guardar();
                return Results.Ok();
            });
            Ruta("POST", "/ClientAbejorro", c =>
            {
                var cli = Leer<GrowerCli>(H(c, "ClientGrower"));
                var g = GrowerDe(cli.Id);
                if (g == null)
                {
                    g = new Grower { Id = Datos.NuevoId() };
                    Datos.Growers.Add(g);
                    Datos.Usuarios.FirstOrDefault(u => u.Id == Num(c, "Id"))?.IdGrowers.Add((int)g.Id);
                }
                (g.Nombre, g.Direccion, g.UrlImg, g.Contacto, g.DiasCredito, g.Telefono, g.CostoColmena, g.CostFleteColmena) =
                    (cli.Nombre, cli.Direccion, cli.UrlImg, cli.Contacto, cli.DiasCredito, cli.Telefono, cli.CostoColmena, cli.CostFleteColmena);
                foreach (var inv in cli.Invernaderos ?? new())
                    AgregarInvernadero(g, inv);
                Guardar();
                return Ok(g);
            });
            app.MapPost("/Foto", async (HttpContext c) =>
            {
                var archivo = (await c.Request.ReadFormAsync()).Files["File"];
                if (archivo == null) return Results.BadRequest();
                var carpeta = Path.Combine(Path.GetDirectoryName(StateFile), "fotos");
                Directory.CreateDirectory(carpeta);
                using (var f = File.Create(Path.Combine(carpeta, Path.GetFileName(archivo.FileName))))
                    await archivo.CopyToAsync(f);
                return Results.Ok();
            });

            // --- Hive introductions and orders ---
            Ruta("POST", "/Introduccion", GuardarIntroduccion);
            Ruta("PUT", "/Introduccion", GuardarIntroduccion);
            Ruta("DELETE", "/Introduccion", c =>
            {
                // Already gone is fine: the app's offline queue may replay a delete.
                foreach (var inv in Datos.Invernaderos) inv.Introducciones.RemoveAll(i => i.Id == Num(c, "Id"));
                Guardar();
                return Results.Ok();
            });
            Ruta("POST", "/Pedido", c => GuardarPedido(c, false));
            Ruta("PUT", "/Pedido", c => GuardarPedido(c, true));
            Ruta("DELETE", "/Pedido", c => Borrar(g => g.Pedidos.RemoveAll(p => p.Id == Num(c, "Id"))));

            // --- Tentative programmes ---
            Ruta("GET", "/GetSemanas", c => Ok(Semanas()));
            Ruta("POST", "/ProgramaTentativo", c => GuardarProgramas(c, false));
            Ruta("PUT", "/ProgramaTentativo", c => GuardarProgramas(c, true));
            Ruta("DELETE", "/ProgramaTentativo", c => Borrar(g => g.Programas.RemoveAll(p => p.Id == Num(c, "Id"))));

            // --- Report recipients and the report ---
            Ruta("POST", "/Email", c => GuardarCorreos(c, false));
            Ruta("PUT", "/Email", c => GuardarCorreos(c, true));
            Ruta("DELETE", "/Email", c => Borrar(g => g.Emails.RemoveAll(e => e.Id == Num(c, "Id"))));
            Ruta("POST", "/StatusPolinizacion", EnviarReporte);

            // --- Catalogues ---
            Ruta("GET", "/Productos", c => H(c, "tipo").ToUpperInvariant() switch
            {
                "CATALOGO" => Ok(Datos.Catalogo.OrderBy(p => p.Nombre).ToList()),
                "PRODVENTA" => Ok(Datos.Productos),
                _ => Results.BadRequest(),
            });
            Ruta("POST", "/ProductosInvernaderos", c =>
            {
                var nombre = Html(c, "nombreProducto").Trim();
                if (nombre == "") return Results.BadRequest();
                if (Datos.Catalogo.Any(p => string.Equals(p.Nombre, nombre, StringComparison.OrdinalIgnoreCase))) return Results.Conflict();
                var nuevo = new ProductoCatalogo { Id = Datos.NuevoId(), Nombre = nombre };
                Datos.Catalogo.Add(nuevo);
                Guardar();
                return Ok(nuevo);
            });
        }

        IResult Borrar(Func<Grower, int> quitar)
        {
            if (Datos.Growers.Sum(quitar) == 0) return Results.NotFound();
            Guardar();
            return Results.Ok();
        }

        IResult GuardarUsuario(HttpContext c, Usuario datos, bool nuevo)
        {
            var actor = SuperAdmin(c);
            if (actor == null) return Results.StatusCode(403);
            if (string.IsNullOrEmpty(datos.Pin) || string.IsNullOrEmpty(datos.Password)) return Results.BadRequest();
            // The PIN names the user at login.
            if (Datos.Usuarios.Any(u => u.Pin == datos.Pin && (nuevo || u.Id != datos.Id))) return Results.Conflict();
            var u = nuevo ? new Usuario { Id = Datos.NuevoId() } : Datos.Usuarios.FirstOrDefault(x => x.Id == datos.Id);
            if (u == null) return Results.NotFound();
            if (nuevo) Datos.Usuarios.Add(u);
            (u.Nombre, u.ApellidoPa, u.ApellidoMa, u.Mail, u.Telefono, u.Pin, u.Password, u.Administrador, u.SuperAdmin) =
                (datos.Nombre, datos.ApellidoPa, datos.ApellidoMa, datos.Mail, datos.Telefono, datos.Pin, datos.Password, datos.Administrador, datos.SuperAdmin);
            u.IdGrowers = (datos.IdGrowers ?? new()).Where(id => GrowerDe(id) != null).Distinct().OrderBy(id => id).ToList();
            Guardar();
            return Ok(Productor(actor));
        }

        IResult GuardarInvernaderos(HttpContext c)
        {
            var g = GrowerDe(Num(c, "IdGrower"));
            if (g == null) return Results.NotFound();
            foreach (var datos in Leer<List<Invernadero>>(H(c, "ListInvernaderos")))
            {
                var inv = datos.Id > 0 ? Datos.Invernadero(datos.Id) : null;
                if (inv == null) { AgregarInvernadero(g, datos); continue; }
                // The app sends stale samplings and introductions along: only the greenhouse's own fields change.
                (inv.Descripcion, inv.Metros, inv.Id_Prod, inv.Producto, inv.Fecha_Inicio, inv.Fecha_Fin) =
                    (datos.Descripcion, datos.Metros, datos.Id_Prod, datos.Producto, datos.Fecha_Inicio, datos.Fecha_Fin);
                AjustarProducto(inv);
            }
            Guardar();
            return Ok(g.Invernaderos);
        }

        void AgregarInvernadero(Grower g, Invernadero datos)
        {
            var inv = new Invernadero
            {
                Id = Datos.NuevoId(), Descripcion = datos.Descripcion, Metros = datos.Metros, Id_Prod = datos.Id_Prod, Producto = datos.Producto,
                Fecha_Alta = datos.Fecha_Alta == default ? Ahora : datos.Fecha_Alta, Fecha_Inicio = datos.Fecha_Inicio, Fecha_Fin = datos.Fecha_Fin,
            };
            AjustarProducto(inv);
            g.Invernaderos.Add(inv);
        }

        IResult GuardarIntroduccion(HttpContext c)
        {
            // Sent HTML-encoded when online, as plain JSON when replayed from the offline queue.
            var i = Leer<Introduccion>(Html(c, "Introduccion"));
            var inv = Datos.Invernadero(i.IdInv);
            if (inv == null) return Results.NotFound();
            // A card created offline has Id 0 until it is stored: its folio names it.
            var previa = Datos.Invernaderos.SelectMany(x => x.Introducciones).FirstOrDefault(x => i.Id > 0 ? x.Id == i.Id
                : x.IdInv == i.IdInv && !string.IsNullOrEmpty(i.FolioIntroduccion) && x.FolioIntroduccion == i.FolioIntroduccion);
            if (previa != null) Datos.Invernadero(previa.IdInv).Introducciones.Remove(previa);
            i.Id = previa?.Id ?? Datos.NuevoId();
            if (string.IsNullOrEmpty(i.FolioIntroduccion)) i.FolioIntroduccion = i.Id.ToString();
            if (i.FechaAlta == default) i.FechaAlta = Ahora;
            inv.Introducciones.Add(i);
            Guardar();
            return Ok(i);
        }

        IResult GuardarPedido(HttpContext c, bool editar)
        {
            var p = Leer<Pedido>(H(c, "Pedido"));
            // The app sends an introduction: with its greenhouse, or with the grower.
            var inv = Datos.Invernadero(p.IdInv);
            var g = inv != null ? GrowerDe(inv) : GrowerDe(p.IdGrower);
            if (g == null) return Results.NotFound();
            if (Semana.DeId(p.IdSemana) == null) return Results.BadRequest();
            var previa = editar ? Datos.Growers.SelectMany(x => x.Pedidos).FirstOrDefault(x => x.Id == p.Id) : null;
            if (editar && previa == null) return Results.NotFound();
            if (previa != null) Datos.Growers.ForEach(x => x.Pedidos.Remove(previa));
            p.Id = previa?.Id ?? Datos.NuevoId();
            p.FechaPedido = previa?.FechaPedido ?? Ahora;
            p.IdInv = 0;
            g.Pedidos.Add(p);
            Guardar();
            return Ok(p);
        }

        IResult GuardarProgramas(HttpContext c, bool editar)
        {
            var lista = Leer<List<Programa>>(H(c, "listaprogramas"));
            foreach (var p in lista)
            {
                var g = GrowerDe(p.IdGrower);
                if (g == null) return Results.NotFound();
                if ((p.IdInv != 0 && !g.Invernaderos.Any(i => i.Id == p.IdInv)) || Semana.DeId(p.IdSemana) == null) return Results.BadRequest();
            }
            foreach (var p in lista)
            {
                var previa = editar && p.Id > 0 ? Datos.Growers.SelectMany(x => x.Programas).FirstOrDefault(x => x.Id == p.Id) : null;
                if (previa != null) Datos.Growers.ForEach(x => x.Programas.Remove(previa));
                p.Id = previa?.Id ?? Datos.NuevoId();
                GrowerDe(p.IdGrower).Programas.Add(p);
            }
            Guardar();
            return Ok(lista);
        }

        IResult GuardarCorreos(HttpContext c, bool editar)
        {
            var lista = Leer<List<Email>>(H(c, "correo"));
            foreach (var e in lista)
            {
                // New recipients come as a PUT with Id 0.
                var previa = editar && e.Id > 0 ? Datos.Growers.SelectMany(g => g.Emails).FirstOrDefault(x => x.Id == e.Id) : null;
                if (previa != null) { (previa.Nombre, previa.Correo) = (e.Nombre, e.Correo); continue; }
                var grower = GrowerDe(e.IdGrower);
                if (grower == null) return Results.NotFound();
                e.Id = Datos.NuevoId();
                grower.Emails.Add(e);
            }
            Guardar();
            return Ok(lista);
        }

        /// <summary>Mails the grower's pollination report to each of its recipients: here, writes it to the output.</summary>
        IResult EnviarReporte(HttpContext c)
        {
            var g = GrowerDe(Num(c, "agricolaId"));
            if (g == null) return Results.NotFound();
            var usuario = Datos.Usuarios.FirstOrDefault(u => u.Id == Num(c, "usuarioId"));
            var cuerpo = new System.Text.StringBuilder();
            cuerpo.AppendLine($"Reporte de polinización de {g.Nombre} al {DateTime.Today:dd/MM/yyyy}" + (usuario != null ? $", enviado por {usuario.Nombre}." : "."));
            foreach (var inv in g.Invernaderos.OrderBy(i => i.Descripcion))
            {
                int colmenas = inv.Introducciones.Sum(i => i.NumColmenas);
                var ultimo = inv.Polinizaciones.OrderByDescending(p => p.Fecha_Creacion).FirstOrDefault();
                cuerpo.AppendLine($"- {inv.Descripcion} ({inv.Producto}, {inv.Metros} m2, del {inv.Fecha_Inicio:dd/MM/yyyy} al {inv.Fecha_Fin:dd/MM/yyyy}): "
                    + $"{colmenas} colmenas ({(inv.Metros > 0 ? colmenas / (inv.Metros / 10000) : 0):0.#} por ha), {inv.Polinizaciones.Count} muestreos, "
                    + (ultimo == null ? "aún no hay muestreos." : $"último muestreo {ultimo.Fecha_Creacion:dd/MM/yyyy}: {ultimo.Porcentaje}% de polinización."));
            }
            foreach (var e in g.Emails)
            {
                var correo = $"Para: {e.Nombre} <{e.Correo}>\nAsunto: Reporte de polinización - {g.Nombre}\n\n{cuerpo}";
                Correos.Add(correo);
                salida.WriteLine("---- correo ----\n" + correo + "---- fin del correo ----");
            }
            return Ok(new { Enviados = g.Emails.Count });
        }
    }
}
