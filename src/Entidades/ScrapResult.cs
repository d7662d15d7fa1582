namespace Privenex.Advanced.Ratificacion.Entidades
{
    /// <summary>
    /// Outcome of a ratification; 0 is success, the rest are the failures the service reports.
    /// </summary>
    public enum ScrapResult
    {
        OK = 0,
        SIN_SESION = 1,
        ADUANA_INVALIDA = 2,
        EMPRESA_INVALIDA = 3,
        YA_RATIFICADO = 4
    }
}
