using System;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmIncolBD.Tests
{
    public class KNmIncolTests : IClassFixture<Service>
    {
        private readonly Service service;

        public KNmIncolTests(Service service)
        {
            this.service = service;
        }

        /// <summary>
        /// A null port reaches the running service; another port lets a test hit one where nothing
        /// listens.
        /// </summary>
        private KNmIncol Connect(string port = null)
        {
            KNmIncol bridge = new KNmIncol();
            bridge.Set_Appserver("localhost", port ?? service.Port);
            return bridge;
        }

        private KNmIncol LoggedIn()
        {
            KNmIncol bridge = Connect();
            object dataOut;
            string error;
            // The stub accepts only a nonempty user with exactly the password the service was
            // started with.
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", Service.Password }, out dataOut, out error));
            Assert.Equal("", error);
            return bridge;
        }

        private static object[] Sql(KNmIncol bridge, params object[] sqlAndParams)
        {
            object rows;
            string error;
            Assert.Equal(0, bridge.EjecutarSQL(sqlAndParams, out rows, out error));
            return (object[])rows;
        }

        [Fact]
        public void ConnectsAndLogsIn()
        {
            KNmIncol bridge = Connect();
            object dataOut;
            string error;
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", Service.Password }, out dataOut, out error));
            Assert.Equal("", error);
            object[] session = (object[])dataOut;
            Assert.Equal("ana", session[0]);
            Assert.False(string.IsNullOrEmpty((string)session[1]));
        }

        [Fact]
        public void RefusedLoginReturnsOneWithTheServiceText()
        {
            object dataOut;
            string error;
            Assert.Equal(1, Connect().ProgramLogin(new object[] { "ana", "wrong" }, out dataOut, out error));
            Assert.Contains("wrong password", error);
            // The stub checks the user before the password, so an empty user is refused even with
            // the right password.
            Assert.Equal(1, Connect().ProgramLogin(new object[] { "", Service.Password }, out dataOut, out error));
            Assert.Contains("no user", error);
        }

        [Fact]
        public void LoginWithNoServiceReturnsZeroWithTheMessage()
        {
            object dataOut;
            string error;
            // Nothing listens on a just-freed port; the bridge is expected to report this as 0,
            // dataOut 0 and a message in error, not by throwing.
            Assert.Equal(0, Connect(Service.FreePort()).ProgramLogin(new object[] { "ana", Service.Password }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void EjecutarSQLRunsStatementsWithParams()
        {
            KNmIncol bridge = LoggedIn();
            Sql(bridge, "CREATE TABLE CLIENTES (ID INTEGER, NOMBRE TEXT)");
            Assert.Empty(Sql(bridge, "INSERT INTO CLIENTES VALUES (?, ?)", 7, "Luisa"));
            object[] rows = Sql(bridge, "SELECT NOMBRE, ID, NULL FROM CLIENTES WHERE ID = ?", 7);
            // SQLite gives integers back as long, so 7 returns as 7L, and the stub turns DBNull
            // into null.
            Assert.Equal(new object[] { "Luisa", 7L, null }, (object[])rows.Single());

            object dataOut;
            string error;
            // The stub catches SQLite's error and answers 1 with its message.
            Assert.Equal(1, bridge.EjecutarSQL(new object[] { "SELEC 1" }, out dataOut, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void MidasProviderCalls()
        {
            KNmIncol bridge = LoggedIn();
            object owner = "";
            int count;
            Sql(bridge, "CREATE TABLE PAISES (CODIGO TEXT, NOMBRE TEXT)");
            Assert.Contains("PAISES", ((string)bridge.AS_GetProviderNames()).Split(','));
            Assert.Equal(new object[] { "CODIGO", "NOMBRE" }, bridge.AS_GetParams("PAISES", ref owner));

            object delta = new object[] { new object[] { "CO", "Colombia" }, new object[] { "PE", "Peru" } };
            // No insert fails, so the stub returns null, which the caller is expected to see as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("PAISES", delta, 0, out count, ref owner));
            Assert.Equal(0, count);
            // One value for two columns fails the insert; with MaxErrors 0 that first error ends
            // the loop, giving count 1 and SQLite's message.
            object failed = bridge.AS_ApplyUpdates("PAISES", new object[] { new object[] { "EC" } }, 0, out count, ref owner);
            Assert.Equal(1, count);
            Assert.Contains("values", (string)((object[])failed)[0]);

            object parameters = new object[0];
            // An empty CommandText reads the whole table, and Count 1 keeps only the first row.
            object records = bridge.AS_GetRecords("PAISES", 1, out count, 0, "", ref parameters, ref owner);
            Assert.Equal(1, count);
            Assert.Equal(new object[] { "CO", "Colombia" }, ((object[])records).Single());
            Assert.Equal(new object[] { "PE", "Peru" }, ((object[])bridge.AS_DataRequest("PAISES", new object[] { "PE" })).Single());
            // Like AS_DataRequest this matches on the first column, but it returns the matching
            // row itself, not an array of rows.
            Assert.Equal(new object[] { "CO", "Colombia" }, bridge.AS_RowRequest("PAISES", new object[] { "CO" }, 0, ref owner));

            // A single non-array value is bound as the statement's only parameter.
            parameters = "PE";
            bridge.AS_Execute("PAISES", "DELETE FROM PAISES WHERE CODIGO = ?", ref parameters, ref owner);
            bridge.AS_GetRecords("PAISES", -1, out count, 0, null, ref parameters, ref owner);
            Assert.Equal(1, count);
        }

        [Fact]
        public void DBNullArgumentsAreSentAsOneEmptyString()
        {
            KNmIncol bridge = LoggedIn();
            object owner = "";
            int count;
            // DBNull.Value is expected to travel as one empty string, which SELECT ? echoes and
            // the ref argument returns.
            object parameters = DBNull.Value;
            object records = bridge.AS_GetRecords("", -1, out count, 0, "SELECT ?", ref parameters, ref owner);
            Assert.Equal(new object[] { "" }, ((object[])records).Single());
            Assert.Equal("", parameters);

            parameters = 5;
            records = bridge.AS_GetRecords("", -1, out count, 0, "SELECT ?", ref parameters, ref owner);
            Assert.Equal(new object[] { 5L }, ((object[])records).Single());

            object dataOut;
            // Generic echoes its input and returns its length, so DBNull.Value shows up as one
            // empty string.
            Assert.Equal(1, bridge.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);

            Sql(bridge, "CREATE TABLE NOTAS (CLAVE TEXT, TEXTO TEXT)");
            Sql(bridge, "INSERT INTO NOTAS VALUES ('', 'sin clave'), ('a', 'con clave')");
            // The empty key from DBNull.Value matches only the row with an empty CLAVE.
            Assert.Equal(new object[] { "", "sin clave" }, ((object[])bridge.AS_DataRequest("NOTAS", DBNull.Value)).Single());
        }

        [Fact]
        public void GenericSendsDataAndGetsItBack()
        {
            object dataOut;
            Assert.Equal(2, LoggedIn().Generic(new object[] { "x", new object[] { 1, "y" } }, out dataOut));
            Assert.Equal(new object[] { "x", new object[] { 1, "y" } }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServerDate()
        {
            Assert.InRange(LoggedIn().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void SessionCalls()
        {
            KNmIncol bridge = LoggedIn();
            bridge.AsignaEmpresa(new object[] { "ACME" });
            bridge.ActualizarSalidas("NM001");
            // The stub logs each call with the session's user and company; Lines is locked because
            // the fixture fills it from another thread.
            lock (service.Lines)
            {
                Assert.Contains("ActualizarSalidas [ana/ACME] NM001", service.Lines);
            }
            Assert.Equal(3, bridge.GenerarRMT(new object[] { "a", "b", "c" }));

            Sql(bridge, "INSERT INTO PROGRAMAS VALUES ('NM001', '/programas/nm001')");
            object paths;
            // An unknown code maps to an empty string, keeping each path at its code's position.
            bridge.BuscarPathProgramaArreglo(new object[] { "NM001", "NM999" }, "", "A", "ana", out paths);
            Assert.Equal(new object[] { "/programas/nm001", "" }, paths);
        }

        [Fact]
        public void ServiceFaultsReachTheCallerAsCOMException()
        {
            object owner = "";
            object parameters = DBNull.Value;
            int count;
            COMException e = Assert.Throws<COMException>(() => LoggedIn().AS_GetRecords("FALTANTE", -1, out count, 0, "", ref parameters, ref owner));
            Assert.Contains("no such table", e.Message);
            object dataOut;
            // The stub refuses every operation but ProgramLogin on a session that never logged in.
            e = Assert.Throws<COMException>(() => Connect().Generic(new object[] { "x" }, out dataOut));
            Assert.Contains("has not logged in", e.Message);
        }

        [Fact]
        public void ReconnectsAfterTheServiceDropsTheSession()
        {
            KNmIncol sql = LoggedIn();
            KNmIncol midas = LoggedIn();
            KNmIncol faulted = LoggedIn();
            // Restart brings up a new process on the same port and database, so all three bridges
            // now hold dropped sessions.
            service.Restart();

            object dataOut;
            object owner = "";
            object parameters = "";
            // Both calls on the dropped session are expected to throw and the next EjecutarSQL to
            // succeed, which the stub allows only after a login.
            Assert.Throws<COMException>(() => sql.Generic(new object[] { "x" }, out dataOut));
            Assert.Throws<COMException>(() => sql.AS_Execute("", "SELECT 1", ref parameters, ref owner));
            Assert.Equal(new object[] { 1L }, Sql(sql, "SELECT 1").Single());
            Assert.Contains("PROGRAMAS", ((string)midas.AS_GetProviderNames()).Split(','));

            // Repeated calls on the dropped session are both expected to throw, and Dispose
            // afterwards is expected not to.
            Assert.Throws<COMException>(() => faulted.Generic(new object[] { "x" }, out dataOut));
            Assert.Throws<COMException>(() => faulted.Generic(new object[] { "x" }, out dataOut));
            faulted.Dispose();
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            KNmIncol bridge = LoggedIn();
            bridge.Dispose();
            object dataOut;
            string error;
            Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
        }
    }
}
