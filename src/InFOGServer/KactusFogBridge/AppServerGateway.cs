/*
 * Exposes a COM-callable gateway that forwards each IAppServer and IAppServerGateway call to a WCF
 * service channel and turns .NET failures into COMException. A caller first runs Set_Appserver to
 * build the channel from a server and service name, then ProgramLogin. The login input is kept so
 * that InicializaServer can rebuild the channel and log in again. AS_ApplyUpdates, AS_GetRecords
 * and EjecutarSQL retry once after such a reconnect on communication or timeout errors, and four
 * other AS_ calls do so on communication errors only. The remaining calls report these errors with
 * the fixed text in Message. Dispose closes the channel, or aborts it when it is faulted.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using System.ServiceModel;

namespace KactusFogBridge
{
    /// <summary>
    /// AutoDual generates a dual class interface from the public members, so their order and
    /// signatures are the binary contract early-bound COM clients depend on.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("213AC2A0-D7E9-4DB5-A260-F362A002FAF8")]
    [ProgId("KNmInFogBD.KNmInFog")]
    public class AppServerGateway : IAppServerGateway, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Fixed user-facing text reported after the exception type name when a timeout or
        /// communication error is not retried.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Service channel used by every call: null until Set_Appserver runs, and replaced each
        /// time InicializaServer reconnects.
        /// </summary>
        private KactusFogBridge.ServiceReference.IFogService com = null;
    
        /// <summary>
        /// g_data_in keeps the last input given to ProgramLogin so InicializaServer can repeat that
        /// login; g_data_out receives the re-login output.
        /// </summary>
        private object g_data_in, g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Last server and service passed to Set_Appserver, reused to rebuild the channel.
        /// </summary>
        private string g_servidor;
        private string g_servicio;

        /// <summary>
        /// On a communication or timeout error it reconnects and logs in again through
        /// InicializaServer, then repeats the call once with the same arguments.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object resultado;

            try
            {
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which a COM caller receives as a Null
                // variant rather than an Empty one.
                return resultado == null ? DBNull.Value : resultado;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so its clause has to come
                // first; service faults are reported with their own message and never retried.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // A failure of this second attempt leaves the method unwrapped, because sibling
                // catch clauses do not see exceptions thrown inside a catch.
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return resultado == null ? DBNull.Value : resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return resultado == null ? DBNull.Value : resultado;
            }
            catch (Exception ex)
            {
                // The type name and message are joined with no separator, for example
                // "System.InvalidOperationException" directly followed by the message text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes COM arguments first: a null CommandText becomes "", a DBNull Params becomes
        /// "", and any non-array Params is wrapped in a one-element array, so DBNull gives { "" }
        /// and 5 gives { 5 }.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object resultado;

            if (CommandText == null) CommandText = "";

            if (Params is DBNull) Params = "";
            object[] varParams = Params is object[] ? (object[])Params : new object[1] { Params };
            try
            {
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref varParams, ref OwnerData);
                // Params is set to "" on return; the varParams the service can update by reference
                // is not handed back to the caller.
                Params = "";
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref varParams, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref varParams, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// A DBNull Data is sent as { "" }; any other value must already be an object array, and
        /// this cast runs before the try, so a wrong type reaches the caller as
        /// InvalidCastException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] varData;
            if (!(Data is DBNull))
                varData = (object[])Data;
            else
                varData = new object[] { "" };

            try
            {
                return com.AS_DataRequest(ProviderName, varData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, varData);
            }
            catch (TimeoutException ex)
            {
                // Unlike AS_ApplyUpdates and AS_GetRecords, a timeout is not retried here; the
                // caller gets the type name followed by Message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as AS_DataRequest, AS_GetParams and AS_RowRequest: one reconnect and retry
        /// for communication errors only.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never reconnects: a communication error is reported with its own message, and a timeout
        /// with the type name and Message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Repeats the login on the rebuilt channel because the contract requires a session and a
        /// new channel starts a new one.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_servicio);
            // A result of 1, whether from the service or from ProgramLogin's own communication and
            // timeout handling, stops the caller's retry with the stored error text.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// COM activation through the ProgId needs this public parameterless constructor; the
        /// channel is only created by Set_Appserver.
        /// </summary>
        public AppServerGateway()
        {
        }

        /// <summary>
        /// Must run before any other call, since every method uses com.
        /// </summary>
        public void Set_Appserver(string servidor, string servicio)
        {
            g_servidor = servidor;
            g_servicio = servicio;

            com = new KactusDiscovery.ServiceWrapper<KactusFogBridge.ServiceReference.IFogService>(servidor, servicio).Channel;
        }

        /// <summary>
        /// Saves the raw input before the cast so that InicializaServer repeats exactly this login.
        /// If Set_Appserver never ran, the null channel raises NullReferenceException, which comes
        /// back as a COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] data_in = (object[])p_data_in;
                object[] data_out;
                int resultado = com.ProgramLogin(data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                // Communication and timeout errors do not throw: they return 1 with p_data_out set
                // to 0 and the error text in p_txtError.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as { "" }; other input must be an object array, cast before the
        /// try. There is no retry, and type name and Message are joined without a space.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data_in;
            if (pDataIN is DBNull)
                data_in = new object[1] { "" };
            else
                data_in = (object[])pDataIN;

            try
            {
                object[] data_out;
                int resultado = com.Generic(data_in, out data_out);
                pDataOUT = data_out;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// This method and the four after it never reconnect, and they separate the type name from
        /// the message with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument comes back as a COMException
                // carrying the cast exception's type and message.
                object[] data_in = (object[])pArrPrograma;
                object[] data_out;
                com.BuscarPathProgramaArreglo(data_in, pStParams, pStTipUsua, pStCodUsua, out data_out);
                pDataOUT = data_out;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] data_in = (object[])pDataIN;
                return com.GenerarRMT(data_in);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] data_in = (object[])pDataIN;
                com.AsignaEmpresa(data_in);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Retries once after InicializaServer on communication or timeout errors, repeating the
        /// cast and the call; pDataOUT and pStError come from whichever attempt completes.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] data_in = (object[])pDataIN;
                object[] data_out;
                int resultado = com.EjecutarSQL(data_in, out data_out, out pStError);
                pDataOUT = data_out;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] data_in = (object[])pDataIN;
                object[] data_out;
                int resultado = com.EjecutarSQL(data_in, out data_out, out pStError);
                pDataOUT = data_out;
                return resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] data_in = (object[])pDataIN;
                object[] data_out;
                int resultado = com.EjecutarSQL(data_in, out data_out, out pStError);
                pDataOUT = data_out;
                return resultado;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Close on a faulted channel throws, so a faulted channel is aborted instead; when com was
        /// never set, nothing happens.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // The cast relies on the channel proxy also implementing IClientChannel, as WCF
                // client channels do.
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

    }
}
