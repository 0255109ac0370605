// Stand-in for the app server: the operations of IKBpParamWCF for one session, with providers' rows kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KBpParamBD.ServiceReference;

namespace AppServer
{
    public class KBpParamService : IKBpParamWCF
    {
        static readonly Dictionary<string, List<object>> Rows = new Dictionary<string, List<object>>();
        static readonly Dictionary<string, object> Params = new Dictionary<string, object>();

        bool loggedIn;

        void CheckLogin()
        {
            if (!loggedIn)
            {
                throw new FaultException("Sesión no iniciada");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = Convert.ToString(pDataIN.ElementAtOrDefault(0));
            loggedIn = user != "" && Convert.ToString(pDataIN.ElementAtOrDefault(1)) != "";
            pDataOUT = loggedIn ? new object[] { user } : null;
            pStError = loggedIn ? "" : "Usuario o clave no válidos";
            return loggedIn ? 0 : 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            lock (Rows)
            {
                if (!Rows.ContainsKey(ProviderName))
                {
                    Rows[ProviderName] = new List<object>();
                }
                Rows[ProviderName].AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckLogin();
            object[] records;
            lock (Rows)
            {
                if (!Rows.ContainsKey(ProviderName))
                {
                    throw new FaultException("Proveedor " + ProviderName + " no existe");
                }
                records = Rows[ProviderName].Take(Count == -1 ? int.MaxValue : Count).ToArray();
                KBpParamService.Params[ProviderName] = Params;
            }
            RecsOut = records.Length;
            return records;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            lock (Rows)
            {
                return string.Join(",", Rows.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin();
            lock (Rows)
            {
                return Params.GetValueOrDefault(ProviderName);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin();
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            lock (Rows)
            {
                KBpParamService.Params[ProviderName] = Params;
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            bool empty = Convert.ToString(pDataIN.ElementAtOrDefault(0)) == "";
            pDataOUT = empty ? null : pDataIN;
            pStError = empty ? "Sentencia vacía" : "";
            return empty ? 1 : 0;
        }
    }
}
