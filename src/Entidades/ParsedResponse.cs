namespace Privenex.Advanced.Ratificacion.Entidades
{
    /// <summary>
    /// ParsedResponse of the replies whose StatusCode comes as a number.
    /// </summary>
    public class ParsedResponse<T>
    {
        public int StatusCode { get; set; }
        public string ApiMessage { get; set; }
        public T ResponseObject { get; set; }
    }
}
