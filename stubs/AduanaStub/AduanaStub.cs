// Stand-in server, not the real services: it plays the customs web API, the AFIP / Kit Maria
// automation API, the Kit registry server and Telegram's Bot API on one loopback address, for the
// tests and the example. Its state lives in memory, seeded from seed.json beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class AduanaStub
    {
        readonly HttpListener listener = new HttpListener();
        readonly JObject seed = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
        readonly HashSet<string> tokens = new HashSet<string>();
        readonly Dictionary<string, DateTime> sesiones = new Dictionary<string, DateTime>();
        readonly HashSet<string> ratificados = new HashSet<string>();

        /// <summary>The texts sent to the Telegram sendMessage path.</summary>
        public List<string> MensajesTelegram { get; } = new List<string>();

        static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            new AduanaStub().Start(prefix);
            Console.WriteLine("AduanaStub escuchando en " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(string prefix)
        {
            listener.Prefixes.Add(prefix.TrimEnd('/') + "/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); }
                    catch (Exception) { return; }
                    // A client that goes away before its answer is written costs only that answer.
                    try { Responder(ctx); }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Responder(HttpListenerContext ctx)
        {
            int status;
            object body;
            try
            {
                var texto = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                var p = texto.Trim().Length > 0 ? JObject.Parse(texto) : new JObject();
                foreach (string clave in ctx.Request.QueryString)
                    if (clave != null) p[clave] = ctx.Request.QueryString[clave];
                (status, body) = Atender(ctx.Request.Url.AbsolutePath, p, ctx.Request.Headers["Authorization"]);
            }
            catch (Exception e)
            {
                (status, body) = (500, new { message = e.Message });
            }
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        (int, object) Atender(string ruta, JObject p, string auth)
        {
            // This accepts any path of the form /bot…/sendMessage, whatever token sits between,
            // and it ignores chat_id. Telegram's Bot API rejects a wrong bot token and requires
            // chat_id.
            if (ruta.StartsWith("/bot") && ruta.EndsWith("/sendMessage"))
            {
                // A missing text is recorded as an empty string, whereas Telegram refuses an empty
                // message with a 400.
                MensajesTelegram.Add(Campo(p, "text"));
                // The reply carries only ok true; Telegram's sendMessage also returns the sent
                // message under result.
                return (200, new { ok = true });
            }

            switch (ruta)
            {
                case "/mongo/api/Account/Login": return Login(Campo(p, "UserName"), Campo(p, "Password"));
                case "/mongo/api/DatosGenericos/Aduana": return (200, seed["aduanas"]);
                case "/Login/GetOperadoresComboKit":
                    var cuenta = Cuenta(Campo(p, "CuitLogin"));
                    return cuenta == null ? Kit(404, "Cuenta desconocida", null) : Kit(200, "OK", Operadores(cuenta, "kitmariaregw10") ?? new JObject());
                case "/Login/KitMariaRegistro":
                    return Operadores(Cuenta(Campo(p, "CuitLogin")), "kitmariaregw10")?.ContainsKey(Campo(p, "CuitDespa")) == true
                        ? Kit(200, "OK", NuevoToken())
                        : Kit(403, Campo(p, "CuitDespa") + " no es operador de " + Campo(p, "CuitLogin"), null);
            }

            if (auth == null || !auth.StartsWith("Bearer ") || !tokens.Contains(auth.Substring(7)))
                return (401, new { message = "Token no emitido" });

            switch (ruta)
            {
                case "/mongo/api/DespachanteImportador/GetDespachantes": return (200, Despachantes(""));
                case "/mongo/api/DespachanteImportador/GetDespachantesPaginado":
                    var lista = Despachantes(Campo(p, "Busqueda"));
                    int desde = int.Parse(Campo(p, "Desde")), hasta = int.Parse(Campo(p, "Hasta"));
                    return (200, new { despachantes = lista.Skip(desde - 1).Take(hasta - desde + 1), total = lista.Count });
                case "/Ratificacion/Login": return LoginAFIP(Campo(p, "Cuit"), Campo(p, "Password"));
                case "/Ratificacion/GetSessionInfo":
                    if (!sesiones.TryGetValue(Campo(p, "Cuit"), out var inicio))
                        return Parsed("404", "No hay sesion AFIP para " + Campo(p, "Cuit"), null);
                    return (200, new { parsedResponse = new { statusCode = "200" }, rawApiResponse = JsonConvert.SerializeObject(new { cuit = Campo(p, "Cuit"), inicio }) });
                case "/Ratificacion/RemoveSessionByCuit":
                    return sesiones.Remove(Campo(p, "CuitLogin")) ? Parsed(200, "Sesion cerrada", null) : Parsed(404, "No hay sesion AFIP para " + Campo(p, "CuitLogin"), null);
                case "/Ratificacion/GetApp":
                    if (!sesiones.ContainsKey(Campo(p, "Cuit")))
                        return Parsed("401", "No hay sesion AFIP para " + Campo(p, "Cuit"), null);
                    return Operadores(Cuenta(Campo(p, "Cuit")), Campo(p, "NombreAplicacion")) == null
                        ? Parsed("404", "La cuenta no tiene el servicio " + Campo(p, "NombreAplicacion"), null)
                        : Parsed("200", "OK", null);
                case "/ConsultaConstacia/getDatos":
                    var persona = seed["personas"][Campo(p, "idPersona")];
                    return (200, new
                    {
                        apellido = persona == null ? null : new JProperty("apellido", persona["apellido"]).ToString(Formatting.None),
                        nombres = persona == null ? null : new JProperty("nombre", persona["nombres"]).ToString(Formatting.None)
                    });
                case "/Ratificacion/CanRatificarDespacho": return CanRatificar(Campo(p, "CuitLogin"), Campo(p, "CuitDespa"));
                case "/Ratificacion/TryRatificarDespacho": return Ratificar(p);
                case "/KitMaria/AutoLoginKitMariaRegistro": return AutoLoginRegistro(p);
                case "/KitMaria/AutoLoginKitDelegado":
                    return Cuenta(Campo(p, "CuitLogin")) == null
                        ? Parsed(404, "Cuenta desconocida: " + Campo(p, "CuitLogin"), null)
                        : Parsed(200, "OK", new { cuit = Campo(p, "CuitLogin"), ticket = NuevoToken(), expira = DateTime.Now.AddHours(12).ToString("s") });
                case "/KitMaria/AutoLoginGetOperadoresComboKit":
                    var titular = Cuenta(Campo(p, "CuitLogin"));
                    return titular == null
                        ? Parsed(404, "Cuenta desconocida: " + Campo(p, "CuitLogin"), null)
                        : Parsed(200, "OK", Operadores(titular, Codigo(p)) ?? new JObject());
            }
            return (404, new { message = "No existe " + ruta });
        }

        (int, object) Login(string usuario, string password)
        {
            if (usuario == "" || password == "")
                return (400, new JObject { [""] = new JArray("The UserName and Password fields are required.") });
            if (!seed["usuarios"].Any(u => (string)u["userName"] == usuario && (string)u["password"] == password))
                return (401, new { message = "Usuario o clave incorrectos" });
            return (200, new { accessToken = NuevoToken() });
        }

        (int, object) LoginAFIP(string cuit, string password)
        {
            var cuenta = Cuenta(cuit);
            if (cuenta == null || (string)cuenta["password"] != password)
                return Parsed("401", "Clave incorrecta para " + cuit, null);
            if (sesiones.ContainsKey(cuit))
                return Parsed("200", "Already have a session open for " + cuit, null);
            sesiones[cuit] = DateTime.Now;
            return Parsed("200", "OK", new { message = "Sesion AFIP iniciada para " + cuit });
        }

        (int, object) CanRatificar(string cuitLogin, string cuitDespa)
        {
            if (!sesiones.ContainsKey(cuitLogin))
                return (200, new { resultMessage = "No hay sesion AFIP para " + cuitLogin, canRatificarResultado = new { wasSuccessful = false } });
            var empresas = Empresas(cuitDespa);
            return (200, new
            {
                resultMessage = "Puede ratificar",
                canRatificarResultado = new
                {
                    wasSuccessful = true,
                    requiresPostComboAgente = empresas != null,
                    comboEmpresaValues = empresas,
                    comboAgenteValues = empresas == null ? null : Despachante(cuitDespa)["agentes"]
                }
            });
        }

        (int, object) Ratificar(JObject p)
        {
            var despacho = Campo(p, "Anio") + Campo(p, "Aduana") + Campo(p, "TipoDeclaracion") + Campo(p, "Secuencia") + Campo(p, "DigitoVerificador");
            var empresas = Empresas(Campo(p, "CuitDespa"));
            if (!sesiones.ContainsKey(Campo(p, "CuitLogin")))
                return (200, new { scrapResult = 1, resultMessage = "No hay sesion AFIP para " + Campo(p, "CuitLogin") });
            if (!seed["aduanas"].Any(a => (string)a["codigo"] == Campo(p, "Aduana")))
                return (200, new { scrapResult = 2, resultMessage = "Aduana inexistente: " + Campo(p, "Aduana") });
            if (empresas != null && !empresas.ContainsKey(Campo(p, "EmpresaCombo")))
                return (200, new { scrapResult = 3, resultMessage = "Empresa no habilitada: " + Campo(p, "EmpresaCombo") });
            if (!ratificados.Add(despacho))
                return (200, new { scrapResult = 4, resultMessage = "El despacho " + despacho + " ya fue ratificado" });
            return (200, new { scrapResult = 0, resultMessage = "Despacho " + despacho + " ratificado" });
        }

        (int, object) AutoLoginRegistro(JObject p)
        {
            var cuenta = Cuenta(Campo(p, "CuitLogin"));
            var operadores = Operadores(cuenta, Codigo(p));
            if (operadores == null)
                return Parsed(404, "La cuenta no tiene el servicio " + Campo(p, "Servicio"), null);
            if (!cuenta["roles"].Any(r => (string)r == Campo(p, "Rol")))
                return Parsed(403, "La cuenta no tiene el rol " + Campo(p, "Rol"), null);
            if (!operadores.ContainsKey(Campo(p, "CuitDespa")))
                return Parsed(403, Campo(p, "CuitDespa") + " no es operador de " + Campo(p, "CuitLogin"), null);
            return Parsed(200, "OK", NuevoToken());
        }

        /// <summary>The value of a request field, by its name in any case; empty when missing.</summary>
        static string Campo(JObject p, string clave)
        {
            return (string)p.GetValue(clave, StringComparison.OrdinalIgnoreCase) ?? "";
        }

        static (int, object) Kit(int statusCode, string apiMessage, object responseObject)
        {
            return (200, new { statusCode, apiMessage, responseObject });
        }

        static (int, object) Parsed(object statusCode, string apiMessage, object responseObject)
        {
            return (200, new { parsedResponse = new { statusCode, apiMessage, responseObject } });
        }

        string NuevoToken()
        {
            var token = Guid.NewGuid().ToString("N");
            tokens.Add(token);
            return token;
        }

        JObject Cuenta(string cuit)
        {
            return seed["cuentas"].Children<JObject>().FirstOrDefault(c => (string)c["cuit"] == cuit);
        }

        JObject Despachante(string cuit)
        {
            return seed["despachantes"].Children<JObject>().FirstOrDefault(d => (string)d["cuit"] == cuit);
        }

        /// <summary>The companies of a broker who acts for several, else null.</summary>
        JObject Empresas(string cuitDespa)
        {
            var empresas = Despachante(cuitDespa)?["empresas"] as JObject;
            return empresas != null && empresas.Count > 1 ? empresas : null;
        }

        /// <summary>The code of the service named in the request, such as kitmariaregw10.</summary>
        string Codigo(JObject p)
        {
            return (string)seed["servicios"][Campo(p, "Servicio")];
        }

        static JObject Operadores(JObject cuenta, string codigo)
        {
            return codigo == null ? null : cuenta?["servicios"]?[codigo] as JObject;
        }

        List<JObject> Despachantes(string busqueda)
        {
            return seed["despachantes"].Children<JObject>()
                .Where(d => ((string)d["nombre"]).Contains(busqueda, StringComparison.OrdinalIgnoreCase) || ((string)d["cuit"]).Contains(busqueda))
                .Select(d => new JObject { ["cuit"] = d["cuit"], ["nombre"] = d["nombre"] })
                .ToList();
        }
    }
}
