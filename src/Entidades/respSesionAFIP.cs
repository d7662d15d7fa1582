namespace Privenex.Advanced.Ratificacion.Entidades
{
    public class respSesionAFIP
    {
        public ParsedResponseAFIP ParsedResponse { get; set; }
        /// <summary>
        /// The session as a JSON string, read by GetSessionInfoRawParsed.
        /// </summary>
        public string RawApiResponse { get; set; }
    }
}
