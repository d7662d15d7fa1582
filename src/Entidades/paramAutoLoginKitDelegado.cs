namespace Privenex.Advanced.Ratificacion.Entidades
{
    /// <summary>
    /// Six settable fields: CuitLogin, CuitDespa, Pass, TokenLogin, UserId and a W10 flag. The
    /// strings start null and W10 starts false.
    /// </summary>
    public class paramAutoLoginKitDelegado
    {
        public string CuitLogin { get; set; }
        public string CuitDespa { get; set; }
        public string Pass { get; set; }
        public string TokenLogin { get; set; }
        public string UserId { get; set; }
        public bool W10 { get; set; }
    }
}
