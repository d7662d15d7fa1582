using Privenex.Advanced.Ratificacion.Entidades;
using Privenex.Advanced.Ratificacion.Services;
using Xunit;

namespace Privenex.Advanced.Ratificacion.Tests
{
    public class ApiServiceTests
    {
        [Fact]
        public void NombreYCodigoDelServicio()
        {
            var api = new ApiService();

            Assert.Equal("Kit Maria (Registro)", api.GetServicioNombre(ServicioAutoLogin.KIT_MARIA_REG_W10));
            Assert.Equal("kitmariaregw10", api.GetServicioCodigo(ServicioAutoLogin.KIT_MARIA_REG_W10));
            Assert.Equal("Kit Maria (Oficialización)", api.GetServicioNombre(ServicioAutoLogin.KIT_MARIA_OFIC_W10));
            Assert.Equal("kitmariaoficw10", api.GetServicioCodigo(ServicioAutoLogin.KIT_MARIA_OFIC_W10));
            Assert.Equal("", api.GetServicioNombre((ServicioAutoLogin)99));
            Assert.Equal("cualquiera", api.GetServicioCodigo((ServicioAutoLogin)99));
        }
    }
}
