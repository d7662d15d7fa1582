namespace Privenex.Advanced.Ratificacion.Entidades
{
    /// <summary>
    /// UserName and Password strings plus an int Proyecto, which defaults to zero.
    /// </summary>
    public class paramsLogin2
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public int Proyecto { get; set; }
    }
}
