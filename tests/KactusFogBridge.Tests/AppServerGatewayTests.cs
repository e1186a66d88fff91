using System;
using FogServer;
using KactusFogBridge;
using Xunit;

namespace KactusFogBridge.Tests
{
    // Cada prueba usa AppServerGateway como el cliente Delphi (Set_Appserver, ProgramLogin y la llamada)
    // contra el servidor de aplicaciones stand-in, iniciado aquí en un puerto libre de 127.0.0.1.
    public class AppServerGatewayTests : IDisposable
    {
        private readonly FogListener servidor = new FogListener("dspEmpleados", "dspCargos");
        private readonly AppServerGateway gateway = new AppServerGateway();
        private readonly int puerto;

        public AppServerGatewayTests()
        {
            puerto = servidor.Start(0);
            gateway.Set_Appserver("127.0.0.1:" + puerto, "KNmInFogWCF");
        }

        public void Dispose()
        {
            gateway.Dispose();
            servidor.Stop();
        }

        [Fact]
        public void ProgramLogin_acepta_y_rechaza_clave_vacia()
        {
            Assert.Equal(1, gateway.ProgramLogin(new object[] { "ana", "" }, out object datos, out string error));
            Assert.Equal("Usuario o clave vacíos", error);

            Assert.Equal(0, gateway.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal(new object[] { "ana" }, (object[])datos);
            Assert.Equal("", error);
        }
    }
}
