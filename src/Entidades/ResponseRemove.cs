namespace Privenex.Advanced.Ratificacion.Entidades
{
    /// <summary>
    /// Wraps a ParsedResponse typed to object, so ResponseObject stays untyped.
    /// </summary>
    public class ResponseRemove
    {
        public ParsedResponse<object> ParsedResponse { get; set; }
    }
}
