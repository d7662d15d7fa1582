namespace Privenex.Advanced.Ratificacion.Entidades
{
    /// <summary>
    /// Roles of the Kit Maria registry auto-login; the number is what goes out as Rol.
    /// </summary>
    public enum RolAutoLogin
    {
        DESPACHANTE = 1,
        IMPORTADOR_EXPORTADOR = 2,
        APODERADO = 3
    }
}
