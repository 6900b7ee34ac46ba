using System;
using System.Runtime.InteropServices;
using RemoteDataBridge;
using Xunit;

namespace KNmRcescBD.Tests
{
    // Each bridge is disposed: the server serves only a few sessions at a time.
    public class JobTests : IClassFixture<StandInServer>
    {
        /// <summary>
        /// Shared fixture: one process and one port for the whole class, and Printed searches the
        /// output of every test in this class, not only the current one.
        /// </summary>
        readonly StandInServer server;

        public JobTests(StandInServer server)
        {
            this.server = server;
        }

        [Fact]
        public void Set_Appserver_connects_to_the_host_and_port_given()
        {
            using (KNmRcesc bridge = new KNmRcesc())
            {
                bridge.Set_Appserver("localhost", server.Port);
                object l_data_out;
                string l_txtError;
                bridge.ProgramLogin(new object[] { "otra" }, out l_data_out, out l_txtError);
                Assert.True(server.Printed("ProgramLogin otra"));
            }
        }

        [Fact]
        public void ProgramLogin_accepts_a_user_and_refuses_an_empty_one()
        {
            using (KNmRcesc bridge = new KNmRcesc())
            {
                bridge.Set_Appserver("localhost", server.Port);
                object l_data_out;
                string l_txtError;
                Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "clave" }, out l_data_out, out l_txtError));
                Assert.Equal(new object[] { "ana", "clave" }, (object[])l_data_out);

                Assert.Equal(1, bridge.ProgramLogin(new object[] { "" }, out l_data_out, out l_txtError));
                Assert.Equal("Login refused: no user", l_txtError);
            }
        }

        [Fact]
        public void AS_GetRecords_sends_Params_as_an_array_and_clears_them()
        {
            using (KNmRcesc bridge = server.LoggedIn("ana"))
            {
                int l_recs;
                object l_owner = null;
                object l_params = new object[] { "ACME", 7 };
                Assert.Equal(new object[] { "ACME", 7 }, (object[])bridge.AS_GetRecords("dspA", -1, out l_recs, 0, null, ref l_params, ref l_owner));
                Assert.Equal(2, l_recs);
                Assert.Equal("", l_params);

                l_params = 5;
                // A scalar Params is expected to reach the server wrapped as a one-item array, so
                // 5 comes back as {5} with one record.
                Assert.Equal(new object[] { 5 }, (object[])bridge.AS_GetRecords("dspA", -1, out l_recs, 0, "", ref l_params, ref l_owner));
                Assert.Equal(1, l_recs);

                l_params = DBNull.Value;
                Assert.Equal(new object[] { "" }, (object[])bridge.AS_GetRecords("dspA", -1, out l_recs, 0, "", ref l_params, ref l_owner));
                Assert.Equal("", l_params);
            }
        }

        [Fact]
        public void AS_ApplyUpdates_sends_the_delta_and_turns_null_into_DBNull()
        {
            using (KNmRcesc bridge = server.LoggedIn("ana"))
            {
                int l_errors;
                object l_owner = null;
                Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("dspB", new object[] { "fila" }, 0, out l_errors, ref l_owner));
                Assert.Equal(0, l_errors);
                Assert.Equal(new object[] { "fila" }, (object[])bridge.AS_GetParams("dspB", ref l_owner));
            }
        }

        [Fact]
        public void AS_DataRequest_returns_the_data_and_sends_DBNull_as_an_empty_item()
        {
            using (KNmRcesc bridge = server.LoggedIn("ana"))
            {
                Assert.Equal(new object[] { 1, "x" }, (object[])bridge.AS_DataRequest("dspC", new object[] { 1, "x" }));
                Assert.Equal(new object[] { "" }, (object[])bridge.AS_DataRequest("dspC", DBNull.Value));
            }
        }

        [Fact]
        public void AS_GetProviderNames_lists_the_providers_used()
        {
            using (KNmRcesc bridge = server.LoggedIn("ana"))
            {
                object l_owner = null;
                object l_params = "p";
                bridge.AS_Execute("dspD", "", ref l_params, ref l_owner);
                bridge.AS_DataRequest("dspE", DBNull.Value);
                Assert.Equal("dspD,dspE", bridge.AS_GetProviderNames());
            }
        }

        [Fact]
        public void AS_GetParams_reads_what_the_provider_was_sent()
        {
            using (KNmRcesc bridge = server.LoggedIn("ana"))
            {
                int l_recs;
                object l_owner = null;
                object l_params = new object[] { "a", 2 };
                bridge.AS_GetRecords("dspF", -1, out l_recs, 0, "", ref l_params, ref l_owner);
                // AS_GetRecords stored Params under dspF, and AS_GetParams reads that entry back.
                Assert.Equal(new object[] { "a", 2 }, (object[])bridge.AS_GetParams("dspF", ref l_owner));
            }
        }

        [Fact]
        public void AS_RowRequest_returns_the_row()
        {
            using (KNmRcesc bridge = server.LoggedIn("ana"))
            {
                object l_owner = null;
                Assert.Equal(new object[] { "r1", 3 }, (object[])bridge.AS_RowRequest("dspG", new object[] { "r1", 3 }, 1, ref l_owner));
            }
        }

        [Fact]
        public void AS_Execute_sends_the_params_to_the_provider()
        {
            using (KNmRcesc bridge = server.LoggedIn("ana"))
            {
                object l_owner = null;
                object l_params = new object[] { "borrar", 9 };
                // CommandText is only logged; the check is that the params were stored for dspH.
                bridge.AS_Execute("dspH", "DELETE", ref l_params, ref l_owner);
                Assert.Equal(new object[] { "borrar", 9 }, (object[])bridge.AS_GetParams("dspH", ref l_owner));
            }
        }

        [Fact]
        public void Generic_returns_the_server_answer_and_sends_DBNull_as_an_empty_item()
        {
            using (KNmRcesc bridge = server.LoggedIn("ana"))
            {
                object l_out;
                Assert.Equal(2, bridge.Generic(new object[] { "a", "b" }, out l_out));
                Assert.Equal(new object[] { "a", "b" }, (object[])l_out);
                // DBNull, sent as {""}, gives a count of 1.
                Assert.Equal(1, bridge.Generic(DBNull.Value, out l_out));
                Assert.Equal(new object[] { "" }, (object[])l_out);
            }
        }

        [Fact]
        public void BuscarFechaServidor_returns_the_server_clock()
        {
            using (KNmRcesc bridge = server.LoggedIn("ana"))
            {
                // Client and server share this machine's clock, so a two-minute window around the
                // test's own time is enough.
                Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void ActualizarSalidas_records_the_exit_of_the_program()
        {
            using (KNmRcesc bridge = server.LoggedIn("luis"))
            {
                bridge.ActualizarSalidas("NMPROG01");
                Assert.True(server.Printed("ActualizarSalidas NMPROG01 luis"));
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_returns_a_path_for_each_program()
        {
            using (KNmRcesc bridge = server.LoggedIn("ana"))
            {
                object l_out;
                bridge.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "", "U", "ana", out l_out);
                // Each path is "/" + pStCodUsua + "/" + program: user ana with P1 and P2 gives
                // /ana/P1 and /ana/P2. pStParams and pStTipUsua are only logged.
                Assert.Equal(new object[] { "/ana/P1", "/ana/P2" }, (object[])l_out);
            }
        }

        [Fact]
        public void GenerarRMT_returns_the_server_result()
        {
            using (KNmRcesc bridge = server.LoggedIn("ana"))
            {
                Assert.Equal(3, bridge.GenerarRMT(new object[] { 1, 2, 3 }));
            }
        }

        [Fact]
        public void AsignaEmpresa_sends_the_company()
        {
            using (KNmRcesc bridge = server.LoggedIn("ana"))
            {
                bridge.AsignaEmpresa(new object[] { "EMP77" });
                Assert.True(server.Printed("AsignaEmpresa EMP77"));
            }
        }

        [Fact]
        public void EjecutarSQL_returns_the_server_result_and_its_error_text()
        {
            using (KNmRcesc bridge = server.LoggedIn("ana"))
            {
                object l_out;
                string l_error;
                // No SQL runs: a non-empty first item gives 0 with the input echoed back.
                Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT 1", 4 }, out l_out, out l_error));
                Assert.Equal(new object[] { "SELECT 1", 4 }, (object[])l_out);
                // An empty first item gives 1 and the error text.
                Assert.Equal(1, bridge.EjecutarSQL(new object[] { "" }, out l_out, out l_error));
                Assert.Equal("No SQL statement", l_error);
            }
        }

        [Fact]
        public void A_server_fault_reaches_the_client_with_its_own_text()
        {
            using (KNmRcesc bridge = new KNmRcesc())
            {
                bridge.Set_Appserver("localhost", server.Port);
                object l_out;
                // This session never logged in, so RequireLogin throws a FaultException. The
                // bridge is expected to surface it as a COMException whose message is exactly the
                // fault text.
                COMException ex = Assert.Throws<COMException>(() => bridge.Generic(new object[] { "a" }, out l_out));
                Assert.Equal("The session has not logged in", ex.Message);
            }
        }

        [Fact]
        public void Dispose_closes_the_connection()
        {
            KNmRcesc bridge = server.LoggedIn("ana");
            bridge.Dispose();
            // After Dispose, a later call is expected to throw rather than open a new connection.
            Assert.Throws<COMException>(() => bridge.GenerarRMT(new object[] { 1 }));
        }
    }
}
