namespace Privenex.Advanced.Ratificacion.Entidades
{
    /// <summary>
    /// Holds one ParsedResponseAFIP under the name ParsedResponse, null until set.
    /// </summary>
    public class respLoginAFIP
    {
        public ParsedResponseAFIP ParsedResponse { get; set; }
    }
}
