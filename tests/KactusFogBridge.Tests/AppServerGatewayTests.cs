/*
 * Runs AppServerGateway end to end against the in-memory FogListener, the same way the Delphi
 * client would. xUnit builds a new instance for each test, so every test gets its own listener,
 * with providers dspEmpleados and dspCargos on a free loopback port, and a gateway aimed at it;
 * Dispose closes both. Nearly every test logs in first through Ingresar, because FogSession
 * rejects calls until ProgramLogin has set its user. Values written by one call are read back by
 * another, and faults from the server are expected to arrive as COMException carrying the server's
 * message.
 */
using System;
using System.Runtime.InteropServices;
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
            // Port 0 lets the system choose a free port. The port actually bound is kept so that
            // tests can reconnect to it or restart the listener on it.
            puerto = servidor.Start(0);
            gateway.Set_Appserver("localhost:" + puerto, "KNmInFogWCF");
        }

        public void Dispose()
        {
            gateway.Dispose();
            servidor.Stop();
        }

        private void Ingresar()
        {
            // FogSession accepts any non-empty user and key, and it remembers "ana" only for the
            // current connection.
            Assert.Equal(0, gateway.ProgramLogin(new object[] { "ana", "clave" }, out object datos, out string error));
        }

        private object Registros(string proveedor, ref object parametros, out int recsOut)
        {
            object ownerData = null;
            // A Count of -1 makes FogSession return every row of the provider.
            return gateway.AS_GetRecords(proveedor, -1, out recsOut, 0, "", ref parametros, ref ownerData);
        }

        private object Aplicar(params object[] delta)
        {
            object ownerData = null;
            int errores;
            object resultado = gateway.AS_ApplyUpdates("dspEmpleados", delta, -1, out errores, ref ownerData);
            // FogSession always reports ErrorCount 0, so any other value here would come from the
            // gateway.
            Assert.Equal(0, errores);
            return resultado;
        }

        [Fact]
        public void ProgramLogin_acepta_y_rechaza_clave_vacia()
        {
            // An empty key makes FogSession return 1 and fill the error text, instead of throwing.
            Assert.Equal(1, gateway.ProgramLogin(new object[] { "ana", "" }, out object datos, out string error));
            Assert.Equal("Usuario o clave vacíos", error);

            Assert.Equal(0, gateway.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal(new object[] { "ana" }, (object[])datos);
            Assert.Equal("", error);

            // Once the listener is stopped, the connection cannot be made. The test expects this
            // failure as a return of 1 with the socket error text in error, not as an exception.
            servidor.Stop();
            gateway.Set_Appserver("localhost:" + puerto, "KNmInFogWCF");
            Assert.Equal(1, gateway.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Contains("Connection refused", error);
        }

        [Fact]
        public void AS_GetProviderNames_da_los_proveedores_del_servidor()
        {
            Ingresar();
            // The expected order is the order of the names passed to the FogListener constructor.
            Assert.Equal(new object[] { "dspEmpleados", "dspCargos" }, (object[])gateway.AS_GetProviderNames());
        }

        [Fact]
        public void AS_ApplyUpdates_y_AS_GetRecords_guardan_y_leen_las_filas()
        {
            Ingresar();
            // FogSession returns null for this call, and the test expects the gateway to hand it
            // back as DBNull.Value.
            Assert.Equal(DBNull.Value, Aplicar("Pérez", "Gómez"));

            object parametros = DBNull.Value;
            Assert.Equal(new object[] { "Pérez", "Gómez" }, (object[])Registros("dspEmpleados", ref parametros, out int recsOut));
            Assert.Equal(2, recsOut);
            // Params went out as DBNull.Value and is expected back as "". The next test expects
            // the same "" after sending an array.
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_GetParams_da_los_parametros_de_AS_GetRecords()
        {
            Ingresar();
            object parametros = new object[] { "x", 1 };
            Registros("dspEmpleados", ref parametros, out int recsOut);
            Assert.Equal("", parametros);
            object ownerData = null;
            // FogSession stored the array sent to AS_GetRecords, so AS_GetParams is expected to
            // return {"x", 1} even though the ref value came back as "".
            Assert.Equal(new object[] { "x", 1 }, (object[])gateway.AS_GetParams("dspEmpleados", ref ownerData));
        }

        [Fact]
        public void AS_RowRequest_da_las_filas_iguales()
        {
            Ingresar();
            Aplicar("a", "b", "a");
            object ownerData = null;
            // FogSession keeps every stored row that Equals the requested row, in storage order,
            // so both "a" rows are returned and "b" is left out.
            Assert.Equal(new object[] { "a", "a" }, (object[])gateway.AS_RowRequest("dspEmpleados", "a", 0, ref ownerData));
        }

        [Fact]
        public void AS_DataRequest_envia_los_datos_y_DBNull_como_vacio()
        {
            Ingresar();
            Assert.Equal(new object[] { "d", 2 }, (object[])gateway.AS_DataRequest("dspEmpleados", new object[] { "d", 2 }));
            // DBNull.Value sent as data is expected to come back as a one-element array holding
            // "".
            Assert.Equal(new object[] { "" }, (object[])gateway.AS_DataRequest("dspEmpleados", DBNull.Value));
        }

        [Fact]
        public void AS_Execute_devuelve_OwnerData()
        {
            Ingresar();
            object parametros = new object[] { "p" };
            object ownerData = null;
            gateway.AS_Execute("dspEmpleados", "UPDATE EMPLEADOS", ref parametros, ref ownerData);
            // FogSession copies CommandText into OwnerData, which is why the ref value equals the
            // SQL text.
            Assert.Equal("UPDATE EMPLEADOS", ownerData);
        }

        [Fact]
        public void Generic_devuelve_los_datos_y_DBNull_como_vacio()
        {
            Ingresar();
            Assert.Equal(2, gateway.Generic(new object[] { "a", "b" }, out object datos));
            Assert.Equal(new object[] { "a", "b" }, (object[])datos);
            // DBNull.Value reaches the server as a one-element array, so the count returned is 1.
            Assert.Equal(1, gateway.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, (object[])datos);
        }

        [Fact]
        public void BuscarFechaServidor_da_la_fecha_del_servidor()
        {
            Ingresar();
            // The server and the test read the same machine clock, so a window of one minute
            // either side absorbs the round trip.
            Assert.InRange(gateway.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_y_AsignaEmpresa_exigen_sesion()
        {
            // No login has happened yet, so FogSession's Validar throws. Its fault message is
            // expected unchanged inside the COMException.
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => gateway.ActualizarSalidas("KNm001")).Message);
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => gateway.AsignaEmpresa(new object[] { "01" })).Message);

            Ingresar();
            gateway.ActualizarSalidas("KNm001");
            gateway.AsignaEmpresa(new object[] { "01" });
        }

        [Fact]
        public void BuscarPathProgramaArreglo_da_los_programas()
        {
            Ingresar();
            gateway.BuscarPathProgramaArreglo(new object[] { "KNm001", "KNm002" }, "", "U", "ana", out object datos);
            Assert.Equal(new object[] { "KNm001", "KNm002" }, (object[])datos);
        }

        [Fact]
        public void GenerarRMT_da_la_cuenta_del_servidor()
        {
            Ingresar();
            // FogSession returns the length of the array it receives, which is 3 here.
            Assert.Equal(3, gateway.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_ejecuta_y_rechaza_sentencia_vacia()
        {
            Ingresar();
            Assert.Equal(0, gateway.EjecutarSQL(new object[] { "SELECT 1" }, out object datos, out string error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])datos);

            Assert.Equal(1, gateway.EjecutarSQL(new object[] { "" }, out datos, out error));
            Assert.Equal("Sentencia vacía", error);
        }

        [Fact]
        public void Dispose_cierra_el_canal()
        {
            Ingresar();
            // After Dispose, any later call is expected to fail as COMException rather than
            // reconnect.
            gateway.Dispose();
            Assert.Throws<COMException>(() => gateway.Generic(new object[] { "a" }, out object datos));
        }

        [Fact]
        public void Falla_del_servidor_llega_como_COMException()
        {
            Ingresar();
            object parametros = DBNull.Value;
            // The provider is not one of the listener's names, so FogSession faults with this
            // message.
            Assert.Equal("Proveedor desconocido: dspNada", Assert.Throws<COMException>(() => Registros("dspNada", ref parametros, out int recsOut)).Message);
        }

        [Fact]
        public void Sesion_perdida_AS_GetRecords_reconecta_e_ingresa_de_nuevo()
        {
            Ingresar();
            Aplicar("Pérez");
            // Stop closes every open connection. Start then opens a listener on the same port, and
            // the next connection gets a new FogSession with no user. The rows stay, because they
            // live in FogListener rather than in the session.
            servidor.Stop();
            servidor.Start(puerto);

            // The first call after the restart is expected to fail and to ask the user to log in
            // again.
            COMException ex = Assert.Throws<COMException>(() => gateway.Generic(new object[] { "a" }, out object datos));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);

            object parametros = DBNull.Value;
            // AS_GetRecords is expected to reconnect and log in again, then return the row stored
            // before the restart. The Generic call that follows then passes Validar.
            Assert.Equal(new object[] { "Pérez" }, (object[])Registros("dspEmpleados", ref parametros, out int recsOut));
            Assert.Equal(1, gateway.Generic(new object[] { "a" }, out object datos));

            servidor.Stop();
            // With the listener stopped for good, the reconnect attempt itself fails, and the
            // socket error is expected in the COMException.
            Assert.Contains("Connection refused", Assert.Throws<COMException>(() => Registros("dspEmpleados", ref parametros, out recsOut)).Message);
        }
    }
}
