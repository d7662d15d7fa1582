/*
 * Runs ApiService and ApiServiceKitRegistro over real HTTP against an AduanaStub and pins the
 * exact strings, objects and exceptions they return. The constructor borrows a free loopback port,
 * starts the stub on it, and points every service URL and the Telegram settings at it through
 * environment variables before building ApiService. Most tests first get a bearer token from
 * Token(), then open an AFIP session where the call depends on one. The stub holds tokens,
 * sessions and ratified despachos in its instance fields, so a test sees only what it created
 * itself. Dispose stops the stub.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Privenex.Advanced.Ratificacion.Entidades;
using Privenex.Advanced.Ratificacion.Services;
using Stubs;
using Xunit;

namespace Privenex.Advanced.Ratificacion.Tests
{
    /// <summary>
    /// Each test gets a fresh stand-in server on a free 127.0.0.1 port, and the settings point at it.
    /// The tests of this class run one after another, so the process-wide settings don't collide.
    /// </summary>
    public class ApiServiceTests : IDisposable
    {
        /// <summary>
        /// This is the account every AFIP-session test logs in with; InicioDeSesionAFIP expects
        /// this CUIT and password to succeed.
        /// </summary>
        const string Cuit = "20111111112", ClaveAfip = "afip111";
        /// <summary>
        /// By the assertions below, DespaSimple yields no company list, DespaConEmpresas yields two
        /// companies and two agents, and Desconocido is an operator of nobody.
        /// </summary>
        const string DespaSimple = "20333333334", DespaConEmpresas = "20444444445", Desconocido = "20999999999";

        readonly AduanaStub stub = new AduanaStub();
        readonly ApiService api;

        public ApiServiceTests()
        {
            // Port 0 lets the OS choose a free port, which is read back from LocalEndpoint. The
            // TcpListener is stopped at once so that the stub's HttpListener can bind the same
            // port.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            stub.Start(url);
            // All four base URLs point at the same stub, which tells the services apart by path
            // alone.
            foreach (var variable in new[] { "ADUANA_API_URL", "ADUANA_APIADV_URL", "KIT_REGISTRO_URL", "TELEGRAM_API_URL" })
                Environment.SetEnvironmentVariable(variable, url);
            // Any bot token and chat id do here, because the stub matches only the
            // /bot…/sendMessage shape and records the text.
            Environment.SetEnvironmentVariable("TELEGRAM_BOT_TOKEN", "bot-prueba");
            Environment.SetEnvironmentVariable("TELEGRAM_CHAT_ID", "42");
            api = new ApiService();
        }

        public void Dispose()
        {
            stub.Stop();
        }

        /// <summary>
        /// Each call mints a new 32-hex token. The stub never forgets a token it issued, so earlier
        /// tokens stay valid within the test.
        /// </summary>
        string Token()
        {
            return api.ObtenerTokenApiZaltano("operador", "clave123");
        }

        [Fact]
        public void NombreYCodigoDelServicio()
        {
            Assert.Equal("Kit Maria (Registro)", api.GetServicioNombre(ServicioAutoLogin.KIT_MARIA_REG_W10));
            Assert.Equal("kitmariaregw10", api.GetServicioCodigo(ServicioAutoLogin.KIT_MARIA_REG_W10));
            Assert.Equal("Kit Maria (Oficialización)", api.GetServicioNombre(ServicioAutoLogin.KIT_MARIA_OFIC_W10));
            Assert.Equal("kitmariaoficw10", api.GetServicioCodigo(ServicioAutoLogin.KIT_MARIA_OFIC_W10));
            // For an enum value with no case, such as 99, the two lookups fall back differently:
            // the name is empty but the code is cualquiera.
            Assert.Equal("", api.GetServicioNombre((ServicioAutoLogin)99));
            Assert.Equal("cualquiera", api.GetServicioCodigo((ServicioAutoLogin)99));
        }

        [Fact]
        public void TokenDeLaApi()
        {
            var token = Token();
            Assert.Matches("^[0-9a-f]{32}$", token);
            // A rejected login comes back as text, 'ERROR: ' plus the server's message, not as an
            // exception.
            Assert.Equal("ERROR: Usuario o clave incorrectos", api.ObtenerTokenApiZaltano("operador", "otra"));
            Assert.StartsWith("ERROR: ", api.ObtenerTokenApiZaltano("", "clave123"));

            // The second login returns the token, a colon and the user name, such as 32 hex digits
            // then :operador.
            Assert.Matches("^[0-9a-f]{32}:operador$", api.ObtenerTokenApiZaltano2("operador", "clave123"));
            // Unlike the first login, this one throws, with the message taken from the text inside
            // the 400 reply.
            var vacio = Assert.Throws<Exception>(() => api.ObtenerTokenApiZaltano2("", "clave123"));
            Assert.Equal("The UserName and Password fields are required.", vacio.Message);

            // With no server to answer, both logins hand on the network error.
            stub.Stop();
            // With no server, both logins throw WebException, so the 'ERROR: ' text covers only
            // answers that a server actually sent.
            Assert.Throws<WebException>(() => api.ObtenerTokenApiZaltano("operador", "clave123"));
            Assert.Throws<WebException>(() => api.ObtenerTokenApiZaltano2("operador", "clave123"));
        }

        [Fact]
        public void InicioDeSesionAFIP()
        {
            var token = Token();
            Assert.Equal("Sesion AFIP iniciada para " + Cuit, api.IniciarSesionAFIP(token, Cuit, ClaveAfip));
            // Logging in twice is not an error: the second call returns OK, and the session stays
            // open.
            Assert.Equal("OK", api.IniciarSesionAFIP(token, Cuit, ClaveAfip));
            var mala = Assert.Throws<Exception>(() => api.IniciarSesionAFIP(token, Cuit, "otra"));
            // A wrong password throws with a fixed prefix, two newlines and then the server's
            // message.
            Assert.Equal("Error al Iniciar Sesion en AFIP\n\nClave incorrecta para " + Cuit, mala.Message);

            // A second account is used so that v2 opens a fresh session and gets the greeting
            // rather than the already-open answer.
            var v2 = api.IniciarSesionAFIPv2(token, "20222222223", "afip222");
            Assert.Equal("Sesion AFIP iniciada para 20222222223", v2.ParsedResponse.ResponseObject.Message);
        }

        [Fact]
        public void EstadoYCierreDeLaSesionAFIP()
        {
            var token = Token();
            // Before login, the status is not '200' and the parsed info is null rather than an
            // exception.
            Assert.NotEqual("200", api.GetSessionInfo(token, Cuit).ParsedResponse.StatusCode);
            Assert.Null(api.GetSessionInfoRawParsed(token, Cuit));

            api.IniciarSesionAFIP(token, Cuit, ClaveAfip);
            Assert.Equal("200", api.VerificarSesionAFIP(token, Cuit).ParsedResponse.StatusCode);
            var sesion = api.GetSessionInfoRawParsed(token, Cuit);
            Assert.Equal(Cuit, sesion.Cuit);
            // Inicio is the stub's clock at login, so it must fall within a minute of now.
            Assert.True(DateTime.Now - sesion.Inicio < TimeSpan.FromMinutes(1));

            Assert.True(api.RemoveSession(token, Cuit));
            // Removal reports whether a session was closed: true the first time, false once none
            // is left.
            Assert.False(api.RemoveSession(token, Cuit));
            Assert.Null(api.GetSessionInfoRawParsed(token, Cuit));
        }

        [Fact]
        public void DelegacionKitMaria()
        {
            var token = Token();
            api.IniciarSesionAFIP(token, Cuit, ClaveAfip);
            Assert.True(api.VerificarDelegacionKitMaria(token, Cuit, ServicioAutoLogin.KIT_MARIA_REG_W10));
            // The account is expected to hold the registry service but not the oficialización one,
            // so the same check gives true and then false.
            Assert.False(api.VerificarDelegacionKitMaria(token, Cuit, ServicioAutoLogin.KIT_MARIA_OFIC_W10));
        }

        [Fact]
        public void NombreYApellidoPorCuit()
        {
            var token = Token();
            Assert.Equal("PEREZ JUAN CARLOS", api.GetNombreApellidoByCuit(token, Cuit));
            // An unknown CUIT yields a single space, not an empty string or null, so a blank test
            // on the result must trim first.
            Assert.Equal(" ", api.GetNombreApellidoByCuit(token, Desconocido));
        }

        [Fact]
        public void PuedeRatificar()
        {
            var token = Token();
            // With no AFIP session, the error comes back as 'ERROR - ' plus the message, and the
            // bare message is also sent once to Telegram.
            Assert.Equal("ERROR - No hay sesion AFIP para " + Cuit, api.CanRatificar(token, Cuit, DespaSimple).mensaje);
            Assert.Equal(new[] { "No hay sesion AFIP para " + Cuit }, stub.MensajesTelegram);

            api.IniciarSesionAFIP(token, Cuit, ClaveAfip);
            var simple = api.CanRatificar(token, Cuit, DespaSimple);
            Assert.Equal("OK", simple.mensaje);
            Assert.Empty(simple.ListaEmpresas);

            var combos = api.CanRatificar(token, Cuit, DespaConEmpresas);
            Assert.Equal("OK", combos.mensaje);
            Assert.Equal(new[] { "ACME SA/30500000001", "LA ESTRELLA SRL/30600000002" }, combos.ListaEmpresas.Select(e => e.Descripcion + "/" + e.Codigo));
            Assert.Equal(new[] { "Despachante/DESP", "Importador/Exportador/IMEX" }, combos.ListaAgentes.Select(a => a.Descripcion + "/" + a.Codigo));

            // A Telegram message that can't be sent is logged, and the answer still comes back.
            Environment.SetEnvironmentVariable("TELEGRAM_API_URL", "http://127.0.0.1:1");
            Assert.Equal("ERROR - No hay sesion AFIP para 20222222223", api.CanRatificar(token, "20222222223", DespaSimple).mensaje);
            Assert.Single(stub.MensajesTelegram);
        }

        [Fact]
        public void RatificarDespacho()
        {
            var token = Token();
            api.IniciarSesionAFIP(token, Cuit, ClaveAfip);
            Assert.Equal("OK - Despacho 24001IC04123456X ratificado", api.RatificarOperacion(token, Cuit, DespaSimple, "24001IC04123456X", "", ""));
            // A despacho ratifies once. Repeating it gives 'ERR - ', the message, three newlines,
            // ' scrap: ' and the ScrapResult name.
            Assert.Equal("ERR - El despacho 24001IC04123456X ya fue ratificado\n\n\n scrap: YA_RATIFICADO", api.RatificarOperacion(token, Cuit, DespaSimple, "24001IC04123456X", "", ""));

            // A broker with companies takes a company code and an agent code; 30600000002 and DESP
            // are among those CanRatificar listed for DespaConEmpresas.
            Assert.StartsWith("OK - ", api.RatificarOperacion(token, Cuit, DespaConEmpresas, "24073IC04000001A", "30600000002", "DESP"));
        }

        [Fact]
        public void AutoLoginsKitMaria()
        {
            var token = Token();
            Assert.Matches("^[0-9a-f]{32}$", api.AutoLoginKitMariaRegistro(token, Cuit, DespaSimple, ServicioAutoLogin.KIT_MARIA_REG_W10, 1));
            var noOperador = Assert.Throws<Exception>(() => api.AutoLoginKitMariaRegistro(token, Cuit, Desconocido, ServicioAutoLogin.KIT_MARIA_REG_W10, 1));
            Assert.Equal("Error en AutoLoginKitMariaRegistro \n\n" + Desconocido + " no es operador de " + Cuit, noOperador.Message);
            // Rol may be given as an int or as RolAutoLogin. IMPORTADOR_EXPORTADOR reaches the
            // server as 2, which the error text below shows.
            Assert.Matches("^[0-9a-f]{32}$", api.AutoLoginKitMariaRegistro(token, Cuit, DespaSimple, ServicioAutoLogin.KIT_MARIA_REG_W10, RolAutoLogin.DESPACHANTE));
            var sinRol = Assert.Throws<Exception>(() => api.AutoLoginKitMariaRegistro(token, Cuit, DespaSimple, ServicioAutoLogin.KIT_MARIA_REG_W10, RolAutoLogin.IMPORTADOR_EXPORTADOR));
            Assert.Equal("Error en AutoLoginKitMariaRegistro \n\nLa cuenta no tiene el rol 2", sinRol.Message);

            var delegado = api.AutoLoginKitDelegado(token, Cuit);
            // The delegated login's result is indexed by the field names the server sent, here
            // cuit and a fresh ticket.
            Assert.Equal(Cuit, delegado["cuit"]);
            Assert.Matches("^[0-9a-f]{32}$", delegado["ticket"]);
            Assert.StartsWith("Error en AutoLoginKitDelegado", Assert.Throws<Exception>(() => api.AutoLoginKitDelegado(token, Desconocido)).Message);

            var operadores = api.AutoLoginGetOperadoresComboKit(token, Cuit, ServicioAutoLogin.KIT_MARIA_REG_W10);
            // The operators come back as a map from each broker CUIT to that broker's name.
            Assert.Equal(new Dictionary<string, string> { [DespaSimple] = "GOMEZ ANA", [DespaConEmpresas] = "LOPEZ MARIO" }, operadores);
        }

        [Fact]
        public void Aduanas()
        {
            Assert.Equal(new[] { "001", "052", "073" }, api.GetAduanas().Select(a => a.Codigo));

            stub.Stop();
            // With the server down, GetAduanas does not throw but falls back to a built-in list of
            // 73 offices, such as 012 CLORINDA.
            var fijas = api.GetAduanas();
            Assert.Equal(73, fijas.Count);
            Assert.Contains(fijas, a => a.Codigo == "012" && a.Descripcion == "CLORINDA");
        }

        [Fact]
        public void Despachantes()
        {
            var token = Token();
            var todos = api.GetDespachantes(token);
            Assert.Equal(new[] { "GOMEZ ANA", "LOPEZ MARIO", "DIAZ LAURA" }, todos.Select(d => d.Nombre));
            Assert.Equal(DespaSimple, todos[0].Cuit);

            // Called with only a token, the paged list returns all three brokers, and Total counts
            // every match, not just the page.
            var pagina = api.GetDespachantesPaginado(token);
            Assert.Equal(3, pagina.Total);
            Assert.Equal(todos.Select(d => d.Cuit), pagina.Despachantes.Select(d => d.Cuit));

            // An unissued token gets a 401, and this call lets the WebException through with the
            // response attached.
            var rechazo = Assert.Throws<WebException>(() => api.GetDespachantesPaginado("token-ajeno"));
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)rechazo.Response).StatusCode);
        }

        [Fact]
        public void RegistroDelKit()
        {
            // ApiServiceKitRegistro needs no token, and its results expose the raw statusCode and
            // responseObject.
            var kit = new ApiServiceKitRegistro();
            var operadores = kit.GetJsonOperadoresComboKit(Cuit, "2222");
            Assert.Equal(200, operadores.statusCode);
            Assert.Equal(new[] { DespaSimple, DespaConEmpresas }, operadores.responseObject.Keys);

            var firma = kit.GetJsonSignToken(Cuit, DespaSimple, "2222");
            Assert.Equal(200, firma.statusCode);
            Assert.Matches("^[0-9a-f]{32}$", firma.responseObject);
            // A non-operator yields 403 inside the result rather than an exception, since the stub
            // sends Kit replies with HTTP 200.
            Assert.Equal(403, kit.GetJsonSignToken(Cuit, Desconocido, "2222").statusCode);
        }
    }
}
