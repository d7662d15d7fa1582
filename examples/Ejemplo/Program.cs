using System;
using System.Linq;
using Privenex.Advanced.Ratificacion.Services;

namespace Privenex.Advanced.Ratificacion.Ejemplo
{
    /// <summary>
    /// Logs in, opens an AFIP session, checks and ratifies a declaration, lists the customs offices
    /// and closes the session, with the data seeded in stubs/AduanaStub/seed.json.
    /// </summary>
    class Program
    {
        static void Main()
        {
            const string cuit = "20111111112", despachante = "20333333334", despacho = "24001IC04123456X";
            var api = new ApiService();

            var token = api.ObtenerTokenApiZaltano("operador", "clave123");
            Console.WriteLine("ObtenerTokenApiZaltano: " + token);
            Console.WriteLine("IniciarSesionAFIP: " + api.IniciarSesionAFIP(token, cuit, "afip111"));
            Console.WriteLine("GetNombreApellidoByCuit: " + api.GetNombreApellidoByCuit(token, cuit));
            var puede = api.CanRatificar(token, cuit, despachante);
            Console.WriteLine($"CanRatificar: {puede.mensaje} ({puede.ListaEmpresas.Count} empresas)");
            Console.WriteLine("RatificarOperacion: " + api.RatificarOperacion(token, cuit, despachante, despacho, "", ""));
            Console.WriteLine("GetAduanas: " + string.Join(", ", api.GetAduanas().Select(a => a.Codigo + " " + a.Descripcion)));
            Console.WriteLine("RemoveSession: " + api.RemoveSession(token, cuit));
        }
    }
}
