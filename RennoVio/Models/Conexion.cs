/*
 * Wraps every call the app makes to one remote HTTP service and mirrors the server's answers into
 * Application.Current.Properties, the persisted key-value store the rest of the app reads. Most
 * methods put their payload (JSON, ids, names) into request headers, send it through the shared
 * HttpClient, and on success refetch the grower list with GetInvernaderos into "GROWERS", then
 * call SavePropertiesAsync so the cache survives a restart. Login has to run first: it fills
 * "PIN", "Productor", "GROWERS", "Catalogo" and "ProductosCompatibles", and later calls such as
 * EnviarCorreos and SyncPendiente read "Productor" back. Pending work kept under "ObjetoSync" and
 * "IntroduccionesSync" is replayed by SyncPendiente and the Sincronizar methods. Outcomes come
 * back as bool or null, not as exceptions, except where a send sits outside a try.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
using RestSharp;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using System.Linq;
using System.Net.Http;
using System.Net;

namespace RennoVio.Models
{
    /// <summary>
    /// Keeps no state apart from the two static fields, so every method shares one connection pool
    /// and one base address.
    /// </summary>
    public static class Conexion
    {
        /// <summary>
        /// Used by every method except SubirFoto, which builds its own HttpClient, and
        /// AgregarInvernaderoMetodo, which uses a RestClient.
        /// </summary>
        static HttpClient client = new HttpClient();
        /// <summary>
        /// Read once, when the type is initialized, from the RENNOVIO_API_URL environment variable,
        /// with the built-in address used only when that variable is unset. Endpoints are appended
        /// by plain string concatenation onto Uri.ToString(), so the base value has to end in a
        /// slash for "checkconnection" to become a path segment.
        /// </summary>
        static Uri urlbase = new Uri(Environment.GetEnvironmentVariable("RENNOVIO_API_URL") ?? "https://api.raldarix.example/");

        public async static Task<bool> CheckInternetConnection()
        {
            // The loading dialog stays up for the whole check, and disposing it in the using block
            // hides it on every exit path, including the catch.
            using (UserDialogs.Instance.Loading("Revisando Conexión"))
            {
                try
                {
                    HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, urlbase + "checkconnection");

                    HttpResponseMessage response = await client.SendAsync(requestMessage);

                    // Only exactly 200 counts as connected; any other status, even another 2xx,
                    // returns false.
                    if(response.StatusCode == HttpStatusCode.OK)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                }catch(Exception ex)
                {
                    // Any failure to reach the server, such as DNS, routing or a timeout, is
                    // logged and reported as no connection instead of being thrown.
                    Console.WriteLine(ex.ToString());
                    return false;
                }

            }

        }

        /// <summary>
        /// The send sits outside the try, so a transport failure propagates to the caller, while a
        /// bad body or a failing follow-up fetch returns false. Values written to Properties before
        /// a failure stay in memory but are not persisted, because the single save comes last.
        /// </summary>
        public async static Task<bool> Login(string pin, string password)
        {

            HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, urlbase + "UsuarioRaldarix");
            requestMessage.Headers.Add("Pin", pin);
            // The password is HTML-encoded before it goes into a header, so for example "a&b" is
            // sent as "a&amp;b".
            requestMessage.Headers.Add("Pass", System.Web.HttpUtility.HtmlEncode(password));

            Productor productor = new Productor();

            HttpResponseMessage response = await client.SendAsync(requestMessage);
            try
            {
                string Json = response.Content.ReadAsStringAsync().Result;
                // Any exception from reading or parsing the body, or from the flag reads below,
                // ends in the catch and yields false.
                productor = Productor.FromJson(Json);

                // EsAdmin is true for both admins and super admins, so a super admin always also
                // has EsAdmin set.
                if (productor.Administrador || productor.SuperAdmin)
                {
                    Application.Current.Properties["EsAdmin"] = true;
                }
                else
                {
                    Application.Current.Properties["EsAdmin"] = false;
                }


                if (productor.SuperAdmin)
                {
                    Application.Current.Properties["EsSuperAdmin"] = true;
                }
                else
                {
                    Application.Current.Properties["EsSuperAdmin"] = false;
                }

                Application.Current.Properties["PIN"] = pin;
                // The password is not kept on the device, neither on its own nor in the stored user.
                Application.Current.Properties.Remove("PWD");
                // The grower list is keyed by the Id the server returned for this user, not by the
                // PIN that was typed.
                Application.Current.Properties["GROWERS"] = await GetInvernaderos(productor.Id.ToString());
                productor.Password = null;
                Application.Current.Properties["Productor"] = productor.ToJson();

                // Stored as raw JSON text and not parsed here; it can be null when reading the
                // body fails.
                Application.Current.Properties["Catalogo"] = await GetCatalogo();

                // GetProductos returns null when the connectivity check fails, and Json.NET
                // serializes null as the text "null", so the key is still written.
                Application.Current.Properties["ProductosCompatibles"] = JsonConvert.SerializeObject(await GetProductos());

                // One save at the end persists all the keys written above together.
                await Application.Current.SavePropertiesAsync();
                return true;

            }

            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Uses the same endpoint as GetProductos, told apart only by the "tipo" header value, and
        /// returns the body text unparsed whatever the status code.
        /// </summary>
        private async static Task<string> GetCatalogo()
        {
            HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, urlbase + "Productos");
            requestMessage.Headers.Add("tipo", "CATALOGO");

            HttpResponseMessage response = await client.SendAsync(requestMessage);

            try
            {
                return response.Content.ReadAsStringAsync().Result;

            }

            catch (Exception)
            {
                return null;
            }


        }

        /// <summary>
        /// Returns the raw body text that every mutating method stores under "GROWERS", whatever
        /// the status code; only an exception while reading the body gives null. A transport
        /// failure while sending is thrown to the caller.
        /// </summary>
        public async static Task<string> GetInvernaderos(string id)
        {
            HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, urlbase + "SyncAbejorro");
            requestMessage.Headers.Add("Id", id);

            HttpResponseMessage response = await client.SendAsync(requestMessage);

            try
            {
                return response.Content.ReadAsStringAsync().Result;

            }

            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// update picks PUT and otherwise POST, both to the same endpoint, with the whole program
        /// list carried in one header.
        /// </summary>
        public async static Task<bool> MandarProgramas(string jsonprogramas, long idproductor, bool update)
        {
            string uri = urlbase + "ProgramaTentativo";

            // This placeholder is always replaced by one of the two branches below.
            HttpRequestMessage request = new HttpRequestMessage();

            if (update)
            {
                request = new HttpRequestMessage(HttpMethod.Put, new Uri(uri));
            }
            else
            {

                request = new HttpRequestMessage(HttpMethod.Post, new Uri(uri));
            }

            request.Headers.Add("listaprogramas", jsonprogramas);

            HttpResponseMessage response = await client.SendAsync(request);

            // On a non-success status the cache is left untouched.
            if (!response.IsSuccessStatusCode)
            {
                var content = response.Content.ReadAsStringAsync().Result;

                return false;
            }
            else
            {
                try
                {
                    var res = response.Content.ReadAsStringAsync().Result;
                    // The refresh uses idproductor and not any id inside the JSON that was sent.
                    Application.Current.Properties["GROWERS"] = await GetInvernaderos(idproductor.ToString());
                    await Application.Current.SavePropertiesAsync();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

        }

        /// <summary>
        /// Deletes by program id; idproductor is used only to refresh the cached grower list
        /// afterwards.
        /// </summary>
        public async static Task<bool> EliminarPrograma(long idproductor, int idprograma)
        {
            string uri = urlbase + "ProgramaTentativo";

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Delete, new Uri(uri));

            request.Headers.Add("Id", idprograma.ToString());

            HttpResponseMessage response = await client.SendAsync(request);

            if (!response.IsSuccessStatusCode)
            {
                var content = response.Content.ReadAsStringAsync().Result;

                return false;
            }
            else
            {
                try
                {
                    var res = response.Content.ReadAsStringAsync().Result;
                    Application.Current.Properties["GROWERS"] = await GetInvernaderos(idproductor.ToString());
                    await Application.Current.SavePropertiesAsync();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

        }

        /// <summary>
        /// Builds the request with RestSharp. The method is first set to Get and then always
        /// overwritten by the update flag, PUT for true and POST for false.
        /// </summary>
        public async static Task<bool> AgregarInvernaderoMetodo(string Jsoninvernaderos, long idgrower, long idproductor, bool update)
        {
            try
            {

                // This local client hides the static HttpClient field inside this method and uses
                // the same base address.
                var client = new RestClient(urlbase);
                var request = new RestRequest("Invernadero", Method.Get);
                if (update)
                {
                    request.Method = Method.Put;
                }
                else
                {
                    request.Method = Method.Post;
                }

                request.AddHeader("IdGrower", idgrower.ToString());
                request.AddHeader("Id", idproductor.ToString());
                request.AddHeader("ListInvernaderos", Jsoninvernaderos);

                // Execute runs synchronously. IsSuccessful is false both for a non-2xx status and
                // for a transport error, which RestSharp reports in the response instead of
                // throwing.
                if (!client.Execute(request).IsSuccessful)
                    return false;

                Application.Current.Properties["GROWERS"] = await GetInvernaderos(idproductor.ToString());
                await Application.Current.SavePropertiesAsync();
                return true;

            }
            catch (Exception)
            {

                return false;
            }
        }

        /// <summary>
        /// The DELETE is keyed only by the greenhouse id; idproductor is used only for the refresh.
        /// </summary>
        public async static Task<bool> EliminarInvernaderoMetodo(long idproductor, int idinvernadero)
        {

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Delete, new Uri(urlbase + "Invernadero"));

            request.Headers.Add("Id", idinvernadero.ToString());

            // Sent outside the try, so a transport failure propagates instead of returning false.
            HttpResponseMessage response = await client.SendAsync(request);
            try
            {
                if (!response.IsSuccessStatusCode)
                    return false;
                var content = response.Content.ReadAsStringAsync().Result;
                Application.Current.Properties["GROWERS"] = await GetInvernaderos(idproductor.ToString());
                await Application.Current.SavePropertiesAsync();
                return true;

            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Having nothing pending counts as success, so callers such as EliminarPolinizacion and
        /// SyncPendiente treat "nothing to send" the same as "sent".
        /// </summary>
        public async static Task<bool> SincronizarInfo(long idproductor)
        {
            if (!Application.Current.Properties.ContainsKey("ObjetoSync") || Application.Current.Properties["ObjetoSync"] == null)
                return true;

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, new Uri(urlbase + "SyncAbejorro"));
            // The whole pending object is sent as a single header value with ToString().
            request.Headers.Add("Polinizaciones", Application.Current.Properties["ObjetoSync"].ToString());

            HttpResponseMessage response = await client.SendAsync(request);
            try
            {
                if (!response.IsSuccessStatusCode)
                    return false;
                var content = response.Content.ReadAsStringAsync().Result;
                // Cleared in memory before the refresh, and persisted only by the save below; if
                // the refresh throws, the method returns false while the in-memory value is
                // already null.
                Application.Current.Properties["ObjetoSync"] = null;
                Application.Current.Properties["GROWERS"] = await GetInvernaderos(idproductor.ToString());
                await Application.Current.SavePropertiesAsync();
                return true;

            }
            catch (Exception)
            {
                return false;
            }


        }

        /// <summary>
        /// Replays the queued introduction records in list order, one request each, and stops at
        /// the first failure.
        /// </summary>
        public async static Task<bool> SincronizarIntroducciones(long idproductor)
        {
            if (!Application.Current.Properties.ContainsKey("IntroduccionesSync") || Application.Current.Properties["IntroduccionesSync"] == null)
                return true;

            //registros a sincronizar
            List<IntroduccionSync> registros = JsonConvert.DeserializeObject<List<IntroduccionSync>>(Application.Current.Properties["IntroduccionesSync"].ToString());
            // A stored text of "null" deserializes to null, which is handled like an empty queue.
            if (registros == null)
                return true;
            try
            {
                foreach (var registro in registros)
                {
                    // A delete for a record that has no server Id (0) has nothing to remove
                    // remotely, so it is skipped without any request.
                    if (registro.Eliminar && registro.Introduccion.Id == 0)
                    {
                        continue;
                    }

                    HttpRequestMessage request = new HttpRequestMessage();

                    // Non-delete records go as PUT when Editar is set, otherwise as POST, carrying
                    // the serialized introduction; deletes go as DELETE carrying only its Id.
                    if (!registro.Eliminar)
                    {

                        if (registro.Editar)
                        {
                            request = new HttpRequestMessage(HttpMethod.Put, new Uri(urlbase + "Introduccion"));
                        }
                        else
                        {
                            request = new HttpRequestMessage(HttpMethod.Post, new Uri(urlbase + "Introduccion"));
                        }

                        string jsonintroduccion = JsonConvert.SerializeObject(registro.Introduccion);
                        request.Headers.Add("Introduccion", jsonintroduccion);

                    }
                    else
                    {
                        request = new HttpRequestMessage(HttpMethod.Delete, new Uri(urlbase + "Introduccion"));
                        request.Headers.Add("Id", registro.Introduccion.Id.ToString());
                    }

                    HttpResponseMessage response = await client.SendAsync(request);
                    // The first failing record stops the replay, and the stored queue keeps that
                    // record and everything after it.
                    if (!response.IsSuccessStatusCode)
                        return false;
                    var content = response.Content.ReadAsStringAsync().Result;
                    // What was sent leaves the queue, so a later failure keeps only the rest pending.
                    Application.Current.Properties["IntroduccionesSync"] = JsonConvert.SerializeObject(registros.Skip(registros.IndexOf(registro) + 1).ToList());
                    // Example: with records A, B, C, after B succeeds IndexOf gives 1 and Skip(2)
                    // leaves only C stored. Saving after every record keeps the persisted queue in
                    // step even if the app stops mid-loop.
                    await Application.Current.SavePropertiesAsync();
                }


                // Once the loop finishes the whole queue is cleared, including any skipped unsaved
                // deletes.
                Application.Current.Properties["IntroduccionesSync"] = null;
                Application.Current.Properties["GROWERS"] = await GetInvernaderos(idproductor.ToString());
                await Application.Current.SavePropertiesAsync();
                return true;

            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Uploads the image as a multipart field named "File" with nombreimagen as its file name.
        /// Any error is swallowed and nothing is returned, so callers cannot tell whether it
        /// worked.
        /// </summary>
        public async static Task SubirFoto(Plugin.Media.Abstractions.MediaFile _mediaFile, string nombreimagen)
        {
            try
            {
                using HttpClient httpClient = new HttpClient();
                using var requestContent = new MultipartFormDataContent();
                using var stream = _mediaFile.GetStream();

                // The whole image is read into memory before the request is built.
                var imageContent = new ByteArrayContent(ReadFully(stream));

                requestContent.Add(imageContent, "File", nombreimagen);

                // The "Modulo" header goes on the outer multipart content, not on the image part.
                requestContent.Headers.Add("Modulo", "Foto Agricultor");

                var response = await httpClient.PostAsync(urlbase+"Foto", requestContent);
                var result = response.Content.ReadAsStringAsync().Result;

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Copies the stream from its current position in 16 KiB chunks until Read returns 0.
        /// Example: a 40 000-byte stream is read as 16384, 16384 and 7232 bytes, then 0 ends the
        /// loop and ToArray returns all 40 000 bytes.
        /// </summary>
        public static byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Always sends a POST carrying the owner id and the client JSON, then refreshes the cached
        /// grower list.
        /// </summary>
        public async static Task<bool> AgregarAgricultorMetodo(string Jsonclientgrower, long idproductor, bool update)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, new Uri(urlbase + "ClientAbejorro"));

            request.Headers.Add("Id", idproductor.ToString());
            request.Headers.Add("ClientGrower", Jsonclientgrower);

            // Sent outside the try, so a transport failure propagates; after a completed send the
            // result is true unless reading the body or the refresh throws.
            HttpResponseMessage response = await client.SendAsync(request);

            try
            {

                var content = response.Content.ReadAsStringAsync().Result;


                Application.Current.Properties["GROWERS"] = await GetInvernaderos(idproductor.ToString());
                await Application.Current.SavePropertiesAsync();
                return true;

            }
            catch (Exception)
            {

                return false;
            }

        }

        /// <summary>
        /// Posts caller-supplied JSON to the same endpoint and header that SincronizarInfo uses for
        /// the queued object.
        /// </summary>
        public async static Task<bool> ActualizarCapturas(string json, long idproductor)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, new Uri(urlbase + "SyncAbejorro"));

            request.Headers.Add("Polinizaciones", json);

            HttpResponseMessage response = await client.SendAsync(request);

            try
            {

                var content = response.Content.ReadAsStringAsync().Result;

                Application.Current.Properties["GROWERS"] = await GetInvernaderos(idproductor.ToString());
                await Application.Current.SavePropertiesAsync();
                return true;

            }
            catch (Exception)
            {

                return false;
            }

        }

        /// <summary>
        /// Runs the connectivity check first, which shows its loading dialog, and returns null
        /// without a request when it fails.
        /// </summary>
        public async static Task<List<ProductosModel>> GetProductos()
        {
            if (!await CheckInternetConnection())
                return null;

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, urlbase + "Productos");
            request.Headers.Add("tipo", "prodVenta");

            HttpResponseMessage response = await client.SendAsync(request);

            try
            {
                List<ProductosModel> arrayProductos = new List<ProductosModel>();
                // A body that deserializes to null makes the OrderBy below throw, which the catch
                // turns into null.
                arrayProductos = JsonConvert.DeserializeObject<List<ProductosModel>>(response.Content.ReadAsStringAsync().Result);


                // The sort is by NombreComercial and is stable, so products with equal names keep
                // the server's order.
                arrayProductos = arrayProductos.OrderBy(x => x.NombreComercial).ToList();

                return arrayProductos;
            }

            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike ActualizarCapturas, this checks the status and leaves the cache untouched on a
        /// non-success status.
        /// </summary>
        public async static Task<bool> MandarPolinizaciones(string jsonpolinizacion, long idproductor)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, new Uri(urlbase + "SyncAbejorro"));
                request.Headers.Add("Polinizaciones", jsonpolinizacion);

                HttpResponseMessage response = await client.SendAsync(request);

                if (!response.IsSuccessStatusCode)
                    return false;

                var content = response.Content.ReadAsStringAsync().Result;

                Application.Current.Properties["GROWERS"] = await GetInvernaderos(idproductor.ToString());
                await Application.Current.SavePropertiesAsync();
                return true;

            }
            catch (Exception)
            {
                return false;
            }

        }

        public async static Task<bool> IntroducirColmena(string jsonintroduccion, int idproductor, bool update)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage();

                if (update)
                {
                    request = new HttpRequestMessage(HttpMethod.Put, new Uri(urlbase + "Introduccion"));
                }
                else
                {
                    request = new HttpRequestMessage(HttpMethod.Post, new Uri(urlbase + "Introduccion"));
                }

                // The JSON is HTML-encoded before being put into the header, so for example each
                // double quote is sent as "&quot;".
                var encodedIntroduccion = System.Web.HttpUtility.HtmlEncode(jsonintroduccion);
                request.Headers.Add("Introduccion", encodedIntroduccion);

                HttpResponseMessage response = await client.SendAsync(request);
                // Only exactly 200 counts as success here, whereas most other methods accept any
                // 2xx.
                if (response.StatusCode != HttpStatusCode.OK)
                    return false;
                var content = response.Content.ReadAsStringAsync().Result;

                Application.Current.Properties["GROWERS"] = await GetInvernaderos(idproductor.ToString());
                await Application.Current.SavePropertiesAsync();
                return true;

            }
            catch (Exception)
            {
                return false;
            }

        }

        public async static Task<bool> EliminarColmena(int idproductor, int idintrod)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Delete, new Uri(urlbase + "Introduccion"));

                request.Headers.Add("Id", idintrod.ToString());

                HttpResponseMessage response = await client.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                    return false;
                var content = response.Content.ReadAsStringAsync().Result;

                Application.Current.Properties["GROWERS"] = await GetInvernaderos(idproductor.ToString());
                await Application.Current.SavePropertiesAsync();
                return true;

            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// After the delete succeeds it replays queued introductions, refetches the grower list,
        /// and then replays the pending sync object, in that order. It returns true once the delete
        /// succeeds even if those follow-up syncs fail, because their results are not checked for
        /// failure.
        /// </summary>
        public async static Task<bool> EliminarPolinizacion(long polinizacionId, long agricultorId)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Delete, new Uri(urlbase + "Polinizacion"));

                request.Headers.Add("Id", polinizacionId.ToString());

                HttpResponseMessage response = await client.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                    return false;
                var content = response.Content.ReadAsStringAsync().Result;

                // The result of this replay is ignored; a failed replay leaves the remaining
                // records queued for a later SyncPendiente.
                await SincronizarIntroducciones(agricultorId);
                // This refresh is persisted by the save inside SincronizarInfo or by the one
                // below.
                Application.Current.Properties["GROWERS"] = await GetInvernaderos(agricultorId.ToString());
                if (await SincronizarInfo(agricultorId))
                {
                    // Shown even when nothing was pending, because SincronizarInfo returns true in
                    // that case.
                    UserDialogs.Instance.Toast("Tu información se sincronizó con éxito");
                    Application.Current.Properties["ObjetoSync"] = null;
                    await Application.Current.SavePropertiesAsync();
                }
                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Posts or puts the payload to the order endpoint, picking PUT when update is true.
        /// </summary>
        public async static Task<bool> MandarColmena(string jsonpolinizacion, int idproductor, bool update)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage();

                if (update)
                {
                    request = new HttpRequestMessage(HttpMethod.Put, new Uri(urlbase + "Pedido"));
                }
                else
                {
                    request = new HttpRequestMessage(HttpMethod.Post, new Uri(urlbase + "Pedido"));
                }

                request.Headers.Add("Pedido", jsonpolinizacion);

                HttpResponseMessage response = await client.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                    return false;
                var content = response.Content.ReadAsStringAsync().Result;

                Application.Current.Properties["GROWERS"] = await GetInvernaderos(idproductor.ToString());
                await Application.Current.SavePropertiesAsync();
                return true;

            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Deletes an order by its id, then refreshes the cached grower list for idproductor.
        /// </summary>
        public async static Task<bool> EliminarPedido(int idproductor, int idpedido)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Delete, new Uri(urlbase + "Pedido"));

                request.Headers.Add("Id", idpedido.ToString());

                HttpResponseMessage response = await client.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                    return false;
                var content = response.Content.ReadAsStringAsync().Result;

                Application.Current.Properties["GROWERS"] = await GetInvernaderos(idproductor.ToString());
                await Application.Current.SavePropertiesAsync();
                return true;

            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// update picks PUT, otherwise POST; the email JSON travels in the "correo" header.
        /// </summary>
        public async static Task<bool> IntroducirCorreo(string jsoncorreo, int idproductor, bool update)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage();

                if (update)
                {
                    request = new HttpRequestMessage(HttpMethod.Put, new Uri(urlbase + "Email"));
                }
                else
                {
                    request = new HttpRequestMessage(HttpMethod.Post, new Uri(urlbase + "Email"));
                }

                request.Headers.Add("correo", jsoncorreo);

                HttpResponseMessage response = await client.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                    return false;
                var content = response.Content.ReadAsStringAsync().Result;

                Application.Current.Properties["GROWERS"] = await GetInvernaderos(idproductor.ToString());
                await Application.Current.SavePropertiesAsync();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes an email entry by its id, then refreshes the cached grower list for idproductor.
        /// </summary>
        public async static Task<bool> EliminarCorreo(int idproductor, int idcorreo)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Delete, new Uri(urlbase + "Email"));

                request.Headers.Add("Id", idcorreo.ToString());

                HttpResponseMessage response = await client.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                    return false;
                var content = response.Content.ReadAsStringAsync().Result;

                Application.Current.Properties["GROWERS"] = await GetInvernaderos(idproductor.ToString());
                await Application.Current.SavePropertiesAsync();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Wraps the week list in a SemanasMostrarModel. The status code is not checked, and any
        /// exception, including a body that fails to deserialize, returns null.
        /// </summary>
        public async static Task<SemanasMostrarModel> GetSemanas()
        {
            try
            {
                SemanasMostrarModel semanasobjeto = new SemanasMostrarModel();

                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, urlbase + "GetSemanas");

                HttpResponseMessage response = await client.SendAsync(request);

                var contentSemanas = response.Content.ReadAsStringAsync().Result;

                semanasobjeto.SemanasMostrar = JsonConvert.DeserializeObject<List<SemanasModel>>(contentSemanas);

                return semanasobjeto;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Creating sends the JSON under "NewUser" and updating under "User", with the acting
        /// user's id in "Id" either way.
        /// </summary>
        public async static Task<bool> AgregarProductor(string Jsonproductor, long idproductor, bool update)
        {
            HttpRequestMessage request = new HttpRequestMessage();
            string nombreAtrib = "NewUser";
            if (update)
            {
                request = new HttpRequestMessage(HttpMethod.Put, new Uri(urlbase + "UsuarioRaldarix"));
                nombreAtrib = "User";
            }
            else
            {
                request = new HttpRequestMessage(HttpMethod.Post, new Uri(urlbase + "UsuarioRaldarix"));
            }

            request.Headers.Add("Id", idproductor.ToString());
            request.Headers.Add(nombreAtrib, Jsonproductor);

            // Sent outside the try, so a transport failure propagates to the caller.
            HttpResponseMessage response = await client.SendAsync(request);

            try
            {
                if (response.IsSuccessStatusCode)
                {
                    var resp = response.Content.ReadAsStringAsync().Result;

                    // The response body replaces the cached "Productor" as-is, so later readers
                    // such as EnviarCorreos and SyncPendiente parse whatever the server sent back.
                    // The grower list is not refreshed here.
                    Application.Current.Properties["Productor"] = resp;

                    await Application.Current.SavePropertiesAsync();
                    return true;
                }
                var content = response.Content.ReadAsStringAsync().Result;
                return false;


            }
            catch (Exception)
            {

                return false;
            }

        }

        /// <summary>
        /// "Id" carries the acting user and "IdDelete" the user to remove; the response body then
        /// replaces the cached "Productor".
        /// </summary>
        public async static Task<bool> EliminarProductor(int idProd, int idproductor)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Delete, new Uri(urlbase + "UsuarioRaldarix"));

                request.Headers.Add("Id", idproductor.ToString());
                request.Headers.Add("IdDelete", idProd.ToString());

                HttpResponseMessage response = await client.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                    return false;
                var content = response.Content.ReadAsStringAsync().Result;

                Application.Current.Properties["Productor"] = content;

                await Application.Current.SavePropertiesAsync();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Needs the cached "Productor" from Login; a missing key or unparsable value lands in the
        /// catch and returns false. The response status is not checked, so any completed send
        /// returns true.
        /// </summary>
        public async static Task<bool> EnviarCorreos(int agricultorId)
        {
            try
            {
                Productor productor = JsonConvert.DeserializeObject<Productor>(Application.Current.Properties["Productor"].ToString());

                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, new Uri(urlbase + "StatusPolinizacion"));

                request.Headers.Add("agricolaId", agricultorId.ToString());
                request.Headers.Add("usuarioId", productor.Id.ToString());

                await client.SendAsync(request);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the cached "Productor" outside any try, so calling it before Login throws instead
        /// of returning false.
        /// </summary>
        public async static Task<bool> SyncPendiente()
        {
            bool success = true;
            Productor productor = Productor.FromJson(Application.Current.Properties["Productor"].ToString());
            if (Application.Current.Properties.ContainsKey("ObjetoSync") && Application.Current.Properties["ObjetoSync"] != null)
            {
                // A failure here returns at once, so queued introductions are not attempted until
                // the pending object has gone through.
                if (await SincronizarInfo(productor.Id))
                {
                    Application.Current.Properties["ObjetoSync"] = null;
                    await Application.Current.SavePropertiesAsync();
                }
                else
                {
                    return false;
                }

            }

            if (Application.Current.Properties.ContainsKey("IntroduccionesSync") && Application.Current.Properties["IntroduccionesSync"] != null)
            {
                // A failed introduction replay still lets the method finish and report false;
                // records already sent have left the queue.
                if (!await SincronizarIntroducciones(productor.Id))
                {
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Sends the HTML-encoded product name, for example "a&amp;b" as "a&amp;amp;b". On success
        /// it refreshes "Catalogo" rather than "GROWERS".
        /// </summary>
        public async static Task<bool> NuevoProducto(string strNombreProducto)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage();
                // Replaces the empty request built on the line before.
                request = new HttpRequestMessage(HttpMethod.Post, new Uri(urlbase + "ProductosInvernaderos"));

                request.Headers.Add("nombreProducto", System.Web.HttpUtility.HtmlEncode(strNombreProducto));

                HttpResponseMessage response = await client.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                    return false;
                var content = response.Content.ReadAsStringAsync().Result;

                Application.Current.Properties["Catalogo"] = await GetCatalogo();
                await Application.Current.SavePropertiesAsync();
                return true;
            }
            catch (Exception){ return false; }
        }

    }


}
