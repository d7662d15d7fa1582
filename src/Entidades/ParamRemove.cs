/*
 * Holds one string, CuitLogin, null until set; there are no other fields.
 */
namespace Privenex.Advanced.Ratificacion.Entidades
{
    public class ParamRemove
    {
        public string CuitLogin { get; set; }
    }
}
