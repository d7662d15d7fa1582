namespace Privenex.Advanced.Ratificacion.Entidades
{
    /// <summary>
    /// Login fields UserName and Password plus lower-case cuitDespachante and aduana, all strings.
    /// </summary>
    public class paramsLogin
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string cuitDespachante { get; set; }
        public string aduana { get; set; }
    }
}
