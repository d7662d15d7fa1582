/*
 * AFIP login fields Cuit, Password, Token and Captcha, all strings, null until set.
 */
namespace Privenex.Advanced.Ratificacion.Entidades
{
    public class ParamLoginAFIP
    {
        public string Cuit { get; set; }
        public string Password { get; set; }
        public string Token { get; set; }
        public string Captcha { get; set; }
    }
}
