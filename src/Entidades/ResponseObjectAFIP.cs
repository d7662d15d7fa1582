namespace Privenex.Advanced.Ratificacion.Entidades
{
    /// <summary>
    /// Holds the Message string that ParsedResponseAFIP carries as its ResponseObject.
    /// </summary>
    public class ResponseObjectAFIP
    {
        public string Message { get; set; }
    }
}
