namespace Privenex.Advanced.Ratificacion.Entidades
{
    /// <summary>
    /// Holds one Cuit string, which is null until set.
    /// </summary>
    public class paramSesionAFIP
    {
        public string Cuit { get; set; }
    }
}
