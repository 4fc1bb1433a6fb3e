using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using Xunit;

namespace KNmRtilaBD.Tests
{
    /// <summary>
    /// One test for each call of the bridge, each through KNmRtila against one running stand-in.
    /// </summary>
    public class KNmRtilaCalls : IClassFixture<Servicio>
    {
        private readonly Servicio servicio;

        public KNmRtilaCalls(Servicio servicio)
        {
            this.servicio = servicio;
        }

        [Fact]
        public void ProgramLogin_accepts_an_account_and_refuses_a_wrong_password()
        {
            // The bridge is built by hand instead of through Conectar, so that the login itself is
            // what is checked.
            using var knmRtila = new KNmRtila();
            knmRtila.Set_Appserver("localhost", servicio.Puerto);
            Assert.Equal(0, knmRtila.ProgramLogin(new object[] { "ana", "secreto" }, out var dataOut, out _));
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal(1, knmRtila.ProgramLogin(new object[] { "ana", "mala" }, out dataOut, out var txtError));
            // A refused login gives an empty array, not null.
            Assert.Empty((object[])dataOut);
            Assert.Contains("ana", txtError);
        }

        [Fact]
        public void AS_ApplyUpdates_then_AS_GetRecords_reads_the_rows_back()
        {
            using var knmRtila = servicio.Conectar();
            object ownerData = "";
            Assert.Equal(DBNull.Value, knmRtila.AS_ApplyUpdates("LEER", new object[] { "Ana", "Luis" }, 0, out var errorCount, ref ownerData));
            knmRtila.AS_ApplyUpdates("LEER", "Eva", 0, out errorCount, ref ownerData);
            Assert.Equal(0, errorCount);
            object parametros = new object[] { "p" };
            // Three rows are stored (Ana, Luis, Eva), and a Count of 2 takes the first two.
            var registros = knmRtila.AS_GetRecords("LEER", 2, out var recsOut, 0, "SELECT", ref parametros, ref ownerData);
            Assert.Equal(new object[] { "Ana", "Luis" }, registros);
            Assert.Equal(2, recsOut);
            Assert.Equal(new object[] { "SELECT", new object[] { "p" } }, ownerData);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_GetProviderNames_lists_the_providers_that_hold_rows()
        {
            using var knmRtila = servicio.Conectar();
            object ownerData = "";
            knmRtila.AS_ApplyUpdates("LISTAR", "fila", 0, out _, ref ownerData);
            Assert.Contains("LISTAR", ((string)knmRtila.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_GetParams_gives_the_provider_row_count()
        {
            using var knmRtila = servicio.Conectar();
            object ownerData = "";
            knmRtila.AS_ApplyUpdates("CONTAR", new object[] { 1, 2, 3 }, 0, out _, ref ownerData);
            Assert.Equal(3, knmRtila.AS_GetParams("CONTAR", ref ownerData));
        }

        [Fact]
        public void AS_RowRequest_gives_one_row()
        {
            using var knmRtila = servicio.Conectar();
            object ownerData = "";
            knmRtila.AS_ApplyUpdates("FILA", new object[] { "cero", "uno" }, 0, out _, ref ownerData);
            // Row is a zero-based index, so 1 picks the second row, "uno".
            Assert.Equal("uno", knmRtila.AS_RowRequest("FILA", 1, 0, ref ownerData));
        }

        [Fact]
        public void AS_DataRequest_sends_the_data()
        {
            using var knmRtila = servicio.Conectar();
            Assert.Equal(new object[] { "DATOS", "a", 2 }, knmRtila.AS_DataRequest("DATOS", new object[] { "a", 2 }));
        }

        [Fact]
        public void AS_Execute_runs_the_provider_command()
        {
            using var knmRtila = servicio.Conectar();
            object ownerData = "";
            knmRtila.AS_ApplyUpdates("BORRAR", new object[] { 1, 2 }, 0, out _, ref ownerData);
            object parametros = "";
            knmRtila.AS_Execute("BORRAR", "DELETE", ref parametros, ref ownerData);
            // DELETE sets Params to the number of rows removed (2) and empties the provider, as
            // the next line checks.
            Assert.Equal(2, parametros);
            Assert.Equal(0, knmRtila.AS_GetParams("BORRAR", ref ownerData));
        }

        [Fact]
        public void Generic_sends_the_input_and_returns_the_output()
        {
            using var knmRtila = servicio.Conectar();
            Assert.Equal(2, knmRtila.Generic(new object[] { "x", 5 }, out var pDataOUT));
            Assert.Equal(new object[] { "ana", "", "x", 5 }, pDataOUT);
        }

        [Fact]
        public void AsignaEmpresa_sets_the_company_of_the_session()
        {
            using var knmRtila = servicio.Conectar();
            knmRtila.AsignaEmpresa(new object[] { "EMP01" });
            knmRtila.Generic(new object[] { "x" }, out var pDataOUT);
            Assert.Equal("EMP01", ((object[])pDataOUT)[1]);
        }

        [Fact]
        public void BuscarFechaServidor_gives_the_server_clock()
        {
            using var knmRtila = servicio.Conectar();
            Assert.InRange(knmRtila.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_reaches_the_service()
        {
            using var knmRtila = servicio.Conectar();
            knmRtila.ActualizarSalidas("PRG77");
            Assert.True(SpinWait.SpinUntil(() => servicio.Salida.Any(l => l.Contains("PRG77") && l.Contains("ana")), TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_gives_one_path_a_program()
        {
            using var knmRtila = servicio.Conectar();
            knmRtila.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "q", "T", "ana", out var pDataOUT);
            // Each program code becomes tipo/usuario/codigo?params.
            Assert.Equal(new object[] { "T/ana/P1?q", "T/ana/P2?q" }, pDataOUT);
        }

        [Fact]
        public void GenerarRMT_sends_the_input()
        {
            using var knmRtila = servicio.Conectar();
            Assert.Equal(3, knmRtila.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_runs_a_statement_and_reports_a_blank_one()
        {
            using var knmRtila = servicio.Conectar();
            Assert.Equal(0, knmRtila.EjecutarSQL(new object[] { "SELECT 1" }, out var pDataOUT, out var pStError));
            Assert.Equal(new object[] { "ana", "SELECT 1" }, pDataOUT);
            Assert.Equal("", pStError);
            // A statement of only whitespace gives 1 and a non-empty error.
            Assert.Equal(1, knmRtila.EjecutarSQL(new object[] { " " }, out pDataOUT, out pStError));
            Assert.NotEmpty(pStError);
        }

        [Fact]
        public void Dispose_closes_the_channel()
        {
            var knmRtila = servicio.Conectar();
            knmRtila.Dispose();
            // After Dispose, the bridge reports the failure as a COMException whose message starts
            // with the full name of ObjectDisposedException.
            var e = Assert.Throws<COMException>(() => knmRtila.GenerarRMT(new object[] { 1 }));
            Assert.StartsWith(typeof(ObjectDisposedException).FullName, e.Message);
        }

        [Fact]
        public void COM_arguments_are_shaped_for_the_contract()
        {
            using var knmRtila = servicio.Conectar();
            object ownerData = "";
            object parametros = DBNull.Value;
            knmRtila.AS_GetRecords("FORMA", -1, out _, 0, null, ref parametros, ref ownerData);
            Assert.Equal(new object[] { "", new object[] { "" } }, ownerData);
            // A DBNull Data argument is likewise sent as { "" }.
            Assert.Equal(new object[] { "FORMA", "" }, knmRtila.AS_DataRequest("FORMA", DBNull.Value));
            knmRtila.Generic(DBNull.Value, out var pDataOUT);
            Assert.Equal(new object[] { "ana", "", "" }, pDataOUT);
        }

        [Fact]
        public void Failures_become_COMExceptions()
        {
            using var knmRtila = servicio.Conectar();
            object parametros = "";
            object ownerData = "";
            var falla = Assert.Throws<COMException>(() => knmRtila.AS_Execute("FALLA", "UPDATE", ref parametros, ref ownerData));
            Assert.Equal("Comando no soportado: UPDATE", falla.Message);
            // Passing a string where an object array is expected fails, but the two methods word
            // the failure differently. ProgramLogin leaves the cast exception's name out of its
            // message.
            var login = Assert.Throws<COMException>(() => knmRtila.ProgramLogin("ana", out _, out _));
            Assert.DoesNotContain(typeof(InvalidCastException).FullName, login.Message);
            var sql = Assert.Throws<COMException>(() => knmRtila.EjecutarSQL("SELECT 1", out _, out _));
            // EjecutarSQL starts its message with the InvalidCastException name followed by two
            // spaces.
            Assert.StartsWith(typeof(InvalidCastException).FullName + "  ", sql.Message);
        }
    }

    /// <summary>
    /// A dropped connection (the stand-in killed and started again on the same port) and calls that
    /// time out (the stand-in stopped).
    /// </summary>
    public class KNmRtilaReconnection
    {
        /// <summary>
        /// The inactivity text that the bridge adds to the messages checked below.
        /// </summary>
        private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        [Fact]
        public void A_retrying_method_reconnects_and_logs_in_again()
        {
            using var servicio = new Servicio();
            using var knmRtila = servicio.Conectar();
            // Restarting drops the bridge's connection, and the new process has no session for it.
            servicio.Reiniciar("ana:secreto");
            // The call succeeds and the output starts with "ana", so the bridge reconnected and
            // logged in again as ana.
            Assert.Equal(0, knmRtila.EjecutarSQL(new object[] { "SELECT 2" }, out var pDataOUT, out _));
            Assert.Equal(new object[] { "ana", "SELECT 2" }, pDataOUT);
        }

        [Fact]
        public void A_method_that_does_not_retry_reports_the_inactivity()
        {
            using var servicio = new Servicio();
            using var knmRtila = servicio.Conectar();
            servicio.Reiniciar("ana:secreto");
            // Generic does not recover after the restart. Its message is an exception type name
            // from System, followed directly by the inactivity text.
            var e = Assert.Throws<COMException>(() => knmRtila.Generic(new object[] { "x" }, out _));
            Assert.StartsWith("System.", e.Message);
            Assert.EndsWith("Exception" + Inactividad, e.Message);
            // ProgramLogin still returns 0 after that failure, with dataOut set to 0 and some text
            // in txtError.
            Assert.Equal(0, knmRtila.ProgramLogin(new object[] { "ana", "secreto" }, out var dataOut, out var txtError));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(txtError);
        }

        [Fact]
        public void A_timed_out_change_is_not_sent_again()
        {
            using var servicio = new Servicio();
            using var lote = servicio.Conectar();
            using var sentencia = servicio.Conectar();
            AcortarEspera(lote);
            AcortarEspera(sentencia);
            // SIGSTOP keeps the connections open but unanswered, so the calls time out instead of
            // failing to connect.
            servicio.Detener();
            object ownerData = "";
            var e = Assert.Throws<COMException>(() => lote.AS_ApplyUpdates("UNAVEZ", new object[] { 1, 2 }, 0, out _, ref ownerData));
            // AS_ApplyUpdates joins the TimeoutException name and the inactivity text directly.
            Assert.Equal(typeof(TimeoutException).FullName + Inactividad, e.Message);
            e = Assert.Throws<COMException>(() => sentencia.EjecutarSQL(new object[] { "UPDATE t SET n = n + 1" }, out _, out _));
            // EjecutarSQL puts two spaces between them, as it does for the cast failure above.
            Assert.Equal(typeof(TimeoutException).FullName + "  " + Inactividad, e.Message);
        }

        /// <summary>
        /// Gives the bridge's channel half a second for each call instead of the binding's minute.
        /// </summary>
        private static void AcortarEspera(KNmRtila knmRtila)
        {
            // Reads the bridge's private field com by reflection and needs it to be an
            // IContextChannel. Renaming or retyping that field breaks this helper.
            var com = (IContextChannel)typeof(KNmRtila).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(knmRtila);
            com.OperationTimeout = TimeSpan.FromMilliseconds(500);
        }

        [Fact]
        public void A_refused_replayed_login_throws_the_service_error()
        {
            using var servicio = new Servicio();
            using var knmRtila = servicio.Conectar();
            servicio.Reiniciar("luis:otra");
            var e = Assert.Throws<COMException>(() => knmRtila.AS_GetProviderNames());
            Assert.Contains("ana", e.Message);
        }
    }
}
