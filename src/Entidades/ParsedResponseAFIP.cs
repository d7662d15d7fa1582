namespace Privenex.Advanced.Ratificacion.Entidades
{
    /// <summary>
    /// ParsedResponse of the AFIP session and login replies; StatusCode comes as a string.
    /// </summary>
    public class ParsedResponseAFIP
    {
        public string StatusCode { get; set; }
        public string ApiMessage { get; set; }
        public ResponseObjectAFIP ResponseObject { get; set; }
    }
}
