namespace Privenex.Advanced.Ratificacion.Entidades
{
    /// <summary>
    /// Registry auto-login fields. Servicio goes out by enum name, while Rol is a bare int, so
    /// DESPACHANTE travels as 1.
    /// </summary>
    public class paramAutoLoginKitMariaRegistro
    {
        public string CuitLogin { get; set; }
        public string CuitDespa { get; set; }
        public string UserId { get; set; }
        public ServicioAutoLogin Servicio { get; set; }
        public int Rol { get; set; }
    }
}
