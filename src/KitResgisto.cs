/*
 * Reply shape for the sign-token request; its responseObject arrives as one string.
 */
namespace Privenex.Advanced.Ratificacion.Services
{
    public class KitResgisto
    {
        public int statusCode { get; set; }
        public string apiMessage { get; set; }
        public string responseObject { get; set; }
    }
}
