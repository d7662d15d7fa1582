/*
 * Pairs a Cuit string with a DateTime, Inicio; both settable, with no checks.
 */
using System;

namespace Privenex.Advanced.Ratificacion.Entidades
{
    public class ApiServicesGetInfoResponseRaw
    {
        public string Cuit { get; set; }
        public DateTime Inicio { get; set; }
    }
}
