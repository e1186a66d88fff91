/*
 * Declares the COM-visible custom calls of the gateway, beyond the IAppServer members, that
 * AppServerGateway forwards to the service.
 */
using System;
using Midas;
using System.Runtime.InteropServices;

namespace KactusFogBridge
{
    [ComVisible(true)]
    [Guid("726D9F7A-7940-420D-8DA8-C84845B937C0")]
    public interface IAppServerGateway
    {
       
        /// <summary>
        /// Must be called before the other members, which all go through the channel it creates.
        /// </summary>
        void Set_Appserver(string servidor, string servicio);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN); 
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
