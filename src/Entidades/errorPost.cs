namespace Privenex.Advanced.Ratificacion.Entidades
{
    /// <summary>
    /// Holds a single Message string, which is null until set.
    /// </summary>
    public class errorPost
    {
        public string Message { get; set; }
    }
}
