namespace Privenex.Advanced.Ratificacion.Entidades
{
    /// <summary>
    /// Wraps one ParsedResponse whose ResponseObject is a single string.
    /// </summary>
    public class ResponseAutoLoginKitMariaRegistro
    {
        public ParsedResponse<string> ParsedResponse { get; set; }
    }
}
