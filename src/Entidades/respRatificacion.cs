namespace Privenex.Advanced.Ratificacion.Entidades
{
    /// <summary>
    /// A ScrapResult paired with a ResultMessage; an unset ScrapResult defaults to 0, which is OK.
    /// </summary>
    public class respRatificacion
    {
        public ScrapResult ScrapResult { get; set; }
        public string ResultMessage { get; set; }
    }
}
