/*
 * Drives the KNmRtila bridge as a COM caller would. It points the bridge at the host and port
 * given as arguments, then logs in with the user and password. It stops with exit code 1 if the
 * login returns anything but 0. Otherwise it calls BuscarFechaServidor, Generic, AS_ApplyUpdates
 * and AS_GetRecords once each and prints every result, rendering out values through Texto.
 */
using System;
using System.Linq;

namespace Example
{
    /// <summary>
    /// Does a COM caller's part: dotnet run --project example -- HOST PORT USER PASSWORD
    /// </summary>
    public static class Program
    {
        private static string Texto(object valor)
        {
            // Renders nested arrays recursively: { 1, { "a", 2 } } prints as "[1, [a, 2]]".
            if (valor is object[] arreglo)
                return "[" + string.Join(", ", arreglo.Select(Texto)) + "]";
            return Convert.ToString(valor);
        }

        public static int Main(string[] args)
        {
            // Disposing the bridge closes its channel, so every call must stay inside this block.
            using (var knmRtila = new KNmRtilaBD.KNmRtila())
            {
                knmRtila.Set_Appserver(args[0], args[1]);
                object dataOut;
                string txtError;
                var login = knmRtila.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out txtError);
                Console.WriteLine("ProgramLogin: " + login + " " + Texto(dataOut) + " " + txtError);
                if (login != 0)
                    return 1;
                Console.WriteLine("BuscarFechaServidor: " + knmRtila.BuscarFechaServidor());
                object pDataOUT;
                var generic = knmRtila.Generic(new object[] { "consulta", 7 }, out pDataOUT);
                Console.WriteLine("Generic: " + generic + " " + Texto(pDataOUT));
                int errorCount;
                object ownerData = "";
                var aplicado = knmRtila.AS_ApplyUpdates("EMPLEADOS", new object[] { "Ana", "Luis" }, 0, out errorCount, ref ownerData);
                // A DBNull result is printed as the word, because Convert.ToString of DBNull.Value
                // gives an empty string.
                Console.WriteLine("AS_ApplyUpdates: " + (aplicado is DBNull ? "DBNull" : Texto(aplicado)) + ", errores " + errorCount);
                int recsOut;
                object parametros = DBNull.Value;
                // A Count of -1 asks for every row, and ownerData is reused from the call above
                // and comes back replaced.
                var registros = knmRtila.AS_GetRecords("EMPLEADOS", -1, out recsOut, 0, "SELECT", ref parametros, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + recsOut + " " + Texto(registros) + " " + Texto(ownerData));
            }
            return 0;
        }
    }
}
