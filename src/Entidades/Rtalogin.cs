namespace Privenex.Advanced.Ratificacion.Entidades
{
    /// <summary>
    /// Holds one AccessToken string, which is null until set.
    /// </summary>
    public class Rtalogin
    {
        public string AccessToken { get; set; }
    }
}
