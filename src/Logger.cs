using System;

namespace Privenex.Advanced.Ratificacion.Services
{
    /// <summary>
    /// Writes one line a call, with the time and the level, to standard error.
    /// </summary>
    public static class Logger
    {
        public static void Info(string mensaje)
        {
            Escribir("INFO", mensaje);
        }

        public static void Error(string mensaje)
        {
            Escribir("ERROR", mensaje);
        }

        static void Escribir(string nivel, string mensaje)
        {
            Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {nivel} {mensaje}");
        }
    }
}
