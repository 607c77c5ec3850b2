/*
 * Each test builds its fixtures through the same client it tests, because Sql wraps EjecutarSQL
 * and asserts that it succeeded. RestartServer aborts the host and reopens it on the same port.
 * That drops every server-side session, but the in-memory database is a static field of
 * HivalService in this process, so tables outlive the host; the lost-session tests rely on this.
 * Errors from the server reach the tests as COMException, except where a test expects another
 * exception type.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KGnHivalBD;
using Xunit;

namespace KGnHivalBD.Tests
{
    /// <summary>
    /// Each test drives a real KGnHival, logged in, against the stand-in app server hosted in this
    /// process on a free localhost port. The stand-in's database is shared, so each test uses its
    /// own tables.
    /// </summary>
    public class KGnHivalTests : IDisposable
    {
        /// <summary>
        /// The text expected at the end of the message when a member fails because the server no
        /// longer has the session.
        /// </summary>
        private const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Field initializers run before the constructor, so the port is chosen before the host is
        /// opened on it.
        /// </summary>
        private readonly int port = FreePort();
        private ServiceHost host;
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own client and login.
        /// </summary>
        private readonly KGnHival hival = new KGnHival();
        private object ownerData;

        public KGnHivalTests()
        {
            host = HivalServer.HivalService.Open(port);
            Connect();
        }

        /// <summary>
        /// Also called after RestartServer to start a new session for the next step of a test.
        /// </summary>
        private void Connect()
        {
            hival.Set_Appserver("localhost", port.ToString());
            object dataOut;
            string error;
            hival.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error);
        }

        public void Dispose()
        {
            // Abort ends the open sessions at once instead of waiting for clients to close them.
            host.Abort();
        }

        /// <summary>
        /// Port 0 lets the OS pick a free port, which is read back and released so the host can
        /// bind it.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private object[] Sql(string sql, params object[] values)
        {
            object rows;
            string error;
            // The SQL text goes first and the values follow, to be bound to its ? marks in order.
            Assert.Equal(0, hival.EjecutarSQL(new object[] { sql }.Concat(values).ToArray(), out rows, out error));
            return (object[])rows;
        }

        /// <summary>
        /// Reusing the port keeps the client's address valid while discarding its session, so the
        /// next call finds no login on the server.
        /// </summary>
        private void RestartServer()
        {
            host.Abort();
            host = HivalServer.HivalService.Open(port);
        }

        [Fact]
        public void ProgramLoginReturnsTheUserOrTheServersText()
        {
            object dataOut;
            string error;
            Assert.Equal(0, hival.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal("ana", ((object[])dataOut)[0]);
            Assert.Equal(1, hival.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
            Assert.Equal("Usuario o clave vacios", error);
        }

        [Fact]
        public void EjecutarSQLRunsWithParametersAndReportsBadSql()
        {
            Sql("CREATE TABLE SQL_T (A, B)");
            Sql("INSERT INTO SQL_T VALUES (?, ?)", 1, "uno");
            // SQLite gives integers back as Int64, hence 1L and not the int that was inserted.
            Assert.Equal(new object[] { 1L, "uno" }, Sql("SELECT * FROM SQL_T")[0]);

            object rows;
            string error;
            Assert.Equal(1, hival.EjecutarSQL(new object[] { "SELEC 1" }, out rows, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void ReadsAProvider()
        {
            Sql("CREATE TABLE PROV_T (CODIGO, NOMBRE)");
            Sql("INSERT INTO PROV_T VALUES (1, 'uno'), (2, 'dos')");
            Assert.Contains("PROV_T", ((string)hival.AS_GetProviderNames()).Split(','));
            // Column names come back in table order.
            Assert.Equal(new object[] { "CODIGO", "NOMBRE" }, hival.AS_GetParams("PROV_T", ref ownerData));

            int count;
            object parameters = new object[0];
            // Count 1 caps the result at one of the two rows.
            hival.AS_GetRecords("PROV_T", 1, out count, 0, null, ref parameters, ref ownerData);
            Assert.Equal(1, count);
            parameters = new object[] { 2 };
            object records = hival.AS_GetRecords("PROV_T", -1, out count, 0, "SELECT NOMBRE FROM PROV_T WHERE CODIGO = ?", ref parameters, ref ownerData);
            Assert.Equal(new object[] { new object[] { "dos" } }, records);

            // The row is looked up by the value of its first column, here CODIGO 2.
            Assert.Equal(new object[] { 2L, "dos" }, hival.AS_RowRequest("PROV_T", 2, 0, ref ownerData));
        }

        [Fact]
        public void AppliesUpdates()
        {
            Sql("CREATE TABLE UPD_T (A, B)");
            int errors;
            object delta = new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" } };
            Assert.Equal(DBNull.Value, hival.AS_ApplyUpdates("UPD_T", delta, 0, out errors, ref ownerData));
            Assert.Equal(0, errors);
            Assert.Equal(2, Sql("SELECT * FROM UPD_T").Length);
        }

        [Fact]
        public void ExecutesACommandWithParameters()
        {
            Sql("CREATE TABLE EXE_T (A)");
            object parameters = new object[] { "x" };
            hival.AS_Execute("EXE_T", "INSERT INTO EXE_T VALUES (?)", ref parameters, ref ownerData);
            Assert.Equal(new object[] { "x" }, Sql("SELECT * FROM EXE_T")[0]);
        }

        [Fact]
        public void DataRequestAndGenericSendTheirDataBack()
        {
            // Both members echo their input, and Generic returns its length, 2.
            Assert.Equal(new object[] { "a", 1 }, hival.AS_DataRequest("P", new object[] { "a", 1 }));
            object dataOut;
            Assert.Equal(2, hival.Generic(new object[] { "a", 1 }, out dataOut));
            Assert.Equal(new object[] { "a", 1 }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServersTime()
        {
            // The two-minute window allows for latency, and both sides read the same clock because
            // the server runs in this process.
            Assert.InRange(hival.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasRecordsProgramUserAndCompany()
        {
            hival.AsignaEmpresa(new object[] { "EMP1" });
            hival.ActualizarSalidas("PRG1");
            // The row pairs the program code with the login user ana and the company set by
            // AsignaEmpresa.
            Assert.Equal(new object[] { "PRG1", "ana", "EMP1" }, Sql("SELECT * FROM SALIDAS WHERE PROGRAMA = 'PRG1'")[0]);
        }

        [Fact]
        public void BuscarPathProgramaArregloGivesEachPath()
        {
            Sql("INSERT INTO PROGRAMAS VALUES ('P1', 'c:\\p1.exe')");
            object paths;
            hival.BuscarPathProgramaArreglo(new object[] { "P1", "NONE" }, "-x", "A", "ana", out paths);
            // A found path gets the parameter string after a space, and a code with no PROGRAMAS
            // row gives null in its slot.
            Assert.Equal(new object[] { "c:\\p1.exe -x", null }, paths);
        }

        [Fact]
        public void GenerarRMTReturnsTheServersResult()
        {
            Assert.Equal(3, hival.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void ReconnectsAndLogsInAgainAfterALostSession()
        {
            Sql("CREATE TABLE LOST_T (A)");
            RestartServer();
            int count;
            object parameters = new object[0];
            // The session died with the restart, so this passes only if AS_GetRecords reconnects
            // and logs in again by itself.
            hival.AS_GetRecords("LOST_T", -1, out count, 0, "", ref parameters, ref ownerData);
            RestartServer();
            // LOST_T still exists and is empty because the database outlived both hosts; Sql must
            // also get through after the second restart.
            Assert.Empty(Sql("SELECT * FROM LOST_T"));
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            hival.Dispose();
            object dataOut;
            // After Dispose a call surfaces as COMException, not as a WCF exception.
            Assert.Throws<COMException>(() => hival.Generic(new object[] { 1 }, out dataOut));
        }

        [Fact]
        public void ServerFaultsBecomeCOMExceptionsWithTheServersText()
        {
            object parameters = null;
            // The server's fault text, here SQLite's syntax error, is carried into the
            // COMException message.
            COMException ex = Assert.Throws<COMException>(() => hival.AS_Execute("P", "SELEC 1", ref parameters, ref ownerData));
            Assert.Contains("syntax error", ex.Message);

            KGnHival fresh = new KGnHival();
            fresh.Set_Appserver("localhost", port.ToString());
            ex = Assert.Throws<COMException>(() => fresh.AS_GetProviderNames());
            Assert.Equal("La sesion no ha iniciado: ejecute ProgramLogin", ex.Message);
        }

        [Fact]
        public void DBNullArgumentsAreSentAsAnEmptyString()
        {
            int count;
            object parameters = DBNull.Value;
            // DBNull.Value in Params is sent as "", so SELECT ? returns one row holding "", and
            // the ref argument comes back as "".
            Assert.Equal(new object[] { new object[] { "" } }, hival.AS_GetRecords("P", -1, out count, 0, "SELECT ?", ref parameters, ref ownerData));
            Assert.Equal("", parameters);
            // The converted value comes back inside a one-element array.
            Assert.Equal(new object[] { "" }, hival.AS_DataRequest("P", DBNull.Value));
            object dataOut;
            hival.Generic(DBNull.Value, out dataOut);
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void AValueThatIsNotAnArrayIsAnInvalidCast()
        {
            // Members sent to the server report a non-array argument as a COMException whose
            // message starts with the exception type, while AS_DataRequest lets
            // InvalidCastException through as it is.
            Assert.StartsWith("System.InvalidCastException", Assert.Throws<COMException>(() => hival.GenerarRMT("x")).Message);
            object paths;
            Assert.StartsWith("System.InvalidCastException", Assert.Throws<COMException>(() => hival.BuscarPathProgramaArreglo("x", "", "", "", out paths)).Message);
            Assert.Throws<InvalidCastException>(() => hival.AS_DataRequest("P", "x"));
        }

        [Fact]
        public void MembersThatDoNotReconnectFailAfterALostSession()
        {
            RestartServer();
            object dataOut;
            // Connect starts a new session before each following restart, so every step tests a
            // single member.
            Assert.EndsWith(Inactivity, Assert.Throws<COMException>(() => hival.Generic(new object[] { 1 }, out dataOut)).Message);
            Connect();
            RestartServer();
            Assert.EndsWith("  " + Inactivity, Assert.Throws<COMException>(() => hival.BuscarFechaServidor()).Message);
            Connect();
            RestartServer();
            object parameters = null;
            // Only the exception type is checked here, not the message.
            Assert.Throws<COMException>(() => hival.AS_Execute("P", "SELECT 1", ref parameters, ref ownerData));
        }
    }
}
