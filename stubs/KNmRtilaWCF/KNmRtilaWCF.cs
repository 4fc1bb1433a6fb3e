// Stand-in for the remote data service: every answer is computed from the request, the session
// and the rows that AS_ApplyUpdates stored in this process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmRtilaBD.ServiceReference;

namespace KNmRtilaWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
    public class KNmRtilaWCF : IKNmRtilaWCF
    {
        public static readonly Dictionary<string, string> Cuentas = new Dictionary<string, string>();
        private static readonly Dictionary<string, List<object>> Proveedores = new Dictionary<string, List<object>>();
        private string usuario;
        private string empresa = "";

        private List<object> Filas(string ProviderName)
        {
            RequiereSesion();
            List<object> filas;
            if (!Proveedores.TryGetValue(ProviderName, out filas))
                Proveedores[ProviderName] = filas = new List<object>();
            return filas;
        }

        private void RequiereSesion()
        {
            if (usuario == null)
                throw new FaultException("No hay una sesión iniciada: llame primero a ProgramLogin");
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (Proveedores)
            {
                var filas = Filas(ProviderName);
                if (Delta is object[])
                    filas.AddRange((object[])Delta);
                else
                    filas.Add(Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] registros;
            lock (Proveedores)
                registros = Filas(ProviderName).Take(Count >= 0 ? Count : int.MaxValue).ToArray();
            RecsOut = registros.Length;
            OwnerData = new object[] { CommandText, Params };
            return registros;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            RequiereSesion();
            return new object[] { ProviderName }.Concat(Data).ToArray();
        }

        public object AS_GetProviderNames()
        {
            RequiereSesion();
            lock (Proveedores)
                return string.Join(",", Proveedores.Where(p => p.Value.Count > 0).Select(p => p.Key));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (Proveedores)
                return Filas(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            lock (Proveedores)
                return Filas(ProviderName)[Convert.ToInt32(Row)];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (Proveedores)
            {
                var filas = Filas(ProviderName);
                if (CommandText != "DELETE")
                    throw new FaultException("Comando no soportado: " + CommandText);
                Params = filas.Count;
                filas.Clear();
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var usuarioPedido = pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            string clave;
            if (pDataIN.Length > 1 && Cuentas.TryGetValue(usuarioPedido, out clave) && clave == Convert.ToString(pDataIN[1]))
            {
                usuario = usuarioPedido;
                pDataOUT = new object[] { usuario };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave no válidos para " + usuarioPedido;
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            RequiereSesion();
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            RequiereSesion();
            Console.WriteLine("Salida del programa " + pStCodProg + " por " + usuario);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            RequiereSesion();
            pDataOUT = pArrPrograma.Select(codigo => (object)(pStTipUsua + "/" + pStCodUsua + "/" + codigo + "?" + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            RequiereSesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            RequiereSesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            RequiereSesion();
            if (string.IsNullOrWhiteSpace(Convert.ToString(pDataIN[0])))
            {
                pDataOUT = new object[0];
                pStError = "La sentencia SQL está vacía";
                return 1;
            }
            pDataOUT = new object[] { usuario }.Concat(pDataIN).ToArray();
            pStError = "";
            return 0;
        }
    }
}
