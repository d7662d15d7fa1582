using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Privenex.Advanced.Ratificacion.Entidades
{
    /// <summary>
    /// Kit Maria services; sent by name in the KitMaria requests.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ServicioAutoLogin
    {
        KIT_MARIA_REG_W10,
        KIT_MARIA_OFIC_W10
    }
}
