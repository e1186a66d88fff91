// Part of the stand-in application server (see FogServer.cs): the answers of one session, in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KactusFogBridge.ServiceReference;

namespace FogServer
{
    public class FogSession : IFogService
    {
        private readonly FogListener servidor;

        public string Usuario { get; private set; }

        public FogSession(FogListener servidor)
        {
            this.servidor = servidor;
        }

        private void Validar()
        {
            if (Usuario == null)
                throw new FaultException("Sesión no iniciada");
        }

        private List<object> Filas(string proveedor)
        {
            Validar();
            if (!servidor.Filas.TryGetValue(proveedor, out List<object> filas))
                throw new FaultException("Proveedor desconocido: " + proveedor);
            return filas;
        }

        private void GuardarParametros(string proveedor, object parametros)
        {
            lock (servidor.Parametros) servidor.Parametros[proveedor] = parametros;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            // Any non-empty user and key are accepted, and the key is never checked.
            if (string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o clave vacíos";
                return 1;
            }
            Usuario = (string)pDataIN[0];
            pDataOUT = new object[] { Usuario };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> filas = Filas(ProviderName);
            // The delta is appended as rows just as it arrives, MaxErrors is ignored and
            // ErrorCount is always 0. The MIDAS AS_ApplyUpdates instead resolves a delta packet of
            // changes against the provider's dataset and counts the failures.
            lock (filas) filas.AddRange(Delta as object[] ?? new[] { Delta });
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<object> filas = Filas(ProviderName);
            object[] registros;
            lock (filas) registros = (Count == -1 ? filas : filas.Take(Count)).ToArray();
            RecsOut = registros.Length;
            GuardarParametros(ProviderName, Params);
            return registros;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Filas(ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Validar();
            return servidor.Filas.Keys.ToArray<object>();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Filas(ProviderName);
            lock (servidor.Parametros) return servidor.Parametros.TryGetValue(ProviderName, out object parametros) ? parametros : new object[0];
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            List<object> filas = Filas(ProviderName);
            lock (filas) return filas.Where(fila => Equals(fila, Row)).ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Filas(ProviderName);
            GuardarParametros(ProviderName, Params);
            OwnerData = CommandText;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Validar();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Validar();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Validar();
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Validar();
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Validar();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Validar();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Validar();
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pDataOUT = null;
                pStError = "Sentencia vacía";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
