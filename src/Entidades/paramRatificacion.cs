namespace Privenex.Advanced.Ratificacion.Entidades
{
    /// <summary>
    /// Ratification fields: login and broker CUITs, a password, the despacho in five parts, a
    /// result message, and company and agent choices. All eleven are strings, so a part with
    /// leading zeros, such as aduana 001, keeps them.
    /// </summary>
    public class paramRatificacion
    {
        public string CuitLogin { get; set; }
        public string CuitDespa { get; set; }
        public string PassLogin { get; set; }
        public string Anio { get; set; }
        public string Aduana { get; set; }
        public string TipoDeclaracion { get; set; }
        public string Secuencia { get; set; }
        public string DigitoVerificador { get; set; }
        public string ResultMessage { get; set; }
        public string EmpresaCombo { get; set; }
        public string TipoAgente { get; set; }
    }
}
