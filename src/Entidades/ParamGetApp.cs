/*
 * Five settable fields: Cuit, Password, Token, NombreAplicacion and a KillOnFail flag, which
 * starts false.
 */
namespace Privenex.Advanced.Ratificacion.Entidades
{
    public class ParamGetApp
    {
        public string Cuit { get; set; }
        public string Password { get; set; }
        public string Token { get; set; }
        public string NombreAplicacion { get; set; }
        public bool KillOnFail { get; set; }
    }
}
