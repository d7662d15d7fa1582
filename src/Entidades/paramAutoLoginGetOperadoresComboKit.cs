namespace Privenex.Advanced.Ratificacion.Entidades
{
    /// <summary>
    /// CuitLogin and UserId strings plus a Servicio, which Newtonsoft serializes by name.
    /// </summary>
    public class paramAutoLoginGetOperadoresComboKit
    {
        public string CuitLogin { get; set; }
        public string UserId { get; set; }
        public ServicioAutoLogin Servicio { get; set; }
    }
}
