/*
 * Reply shape for the operators request; responseObject is deserialized as a string-to-string map.
 */
using System.Collections.Generic;

namespace Privenex.Advanced.Ratificacion.Services
{
    public class KitRegistroOperadores
    {
        public int statusCode { get; set; }
        public string apiMessage { get; set; }
        public Dictionary<string, string> responseObject { get; set; }
    }
}
