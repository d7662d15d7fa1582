namespace Privenex.Advanced.Ratificacion.Entidades
{
    /// <summary>
    /// A ResultMessage string paired with a CanRatificarResultado, both null until set.
    /// </summary>
    public class respCanRatificacion
    {
        public string ResultMessage { get; set; }
        public CanRatificarResultado CanRatificarResultado { get; set; }
    }
}
