/*
 * Checks how a bridge behaves when its server process is killed and started again, which ends the
 * server session its login belonged to. The cases are a call the bridge repeats after logging in
 * again, a login broken by the dropped transport, a call that surfaces the inactivity text, and a
 * repeated login that the new server refuses.
 */
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using RemoteDataBridge;
using Xunit;

namespace KNmRcescBD.Tests
{
    // Each test runs its own server, which goes away and comes back on the same port.
    public class ReconnectTests
    {
        /// <summary>
        /// Assert.EndsWith lets the exception message carry other text ahead of this one.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        [Fact]
        public void A_dropped_connection_is_reconnected_with_a_new_login_and_the_call_retried()
        {
            using (StandInServer server = new StandInServer())
            using (KNmRcesc bridge = server.LoggedIn("ana"))
            {
                // Restart kills the process and starts a new one, so the bridge's channel and the
                // session holding user ana are both gone.
                server.Restart();
                int l_recs;
                object l_owner = null;
                object l_params = new object[] { "x" };
                // The new server session answers only after the login is repeated.
                Assert.Equal(new object[] { "x" }, (object[])bridge.AS_GetRecords("dspA", -1, out l_recs, 0, "", ref l_params, ref l_owner));
            }
        }

        [Fact]
        public void A_new_channel_ends_the_session_of_the_old_one()
        {
            using (StandInServer server = new StandInServer())
            {
                KNmRcesc bridge = server.LoggedIn("ana");
                // Kept open, the old sessions would fill the server, which serves 10 at a time.
                for (int i = 0; i < 10; i++) bridge.Set_Appserver("localhost", server.Port);
                // The login runs on a task with a 30-second limit, so a server with no free
                // session makes the test fail instead of hanging.
                Task<int> l_login = Task.Run(() => { object l_data_out; string l_txtError; return bridge.ProgramLogin(new object[] { "ana" }, out l_data_out, out l_txtError); });
                Assert.True(l_login.Wait(30000));
                Assert.Equal(0, l_login.Result);
                // Not inside a using block, so the bridge is disposed by hand before the server
                // goes.
                bridge.Dispose();
            }
        }

        [Fact]
        public void A_login_that_the_transport_breaks_is_not_accepted()
        {
            using (StandInServer server = new StandInServer())
            using (KNmRcesc bridge = server.LoggedIn("ana"))
            {
                server.Restart();
                object l_data_out;
                string l_txtError;
                // The old channel is broken, and ProgramLogin is expected to report 1 with some
                // error text rather than reconnect and succeed.
                Assert.Equal(1, bridge.ProgramLogin(new object[] { "ana" }, out l_data_out, out l_txtError));
                Assert.NotEmpty(l_txtError);
            }
        }

        [Fact]
        public void A_call_that_does_not_reconnect_throws_the_inactivity_text()
        {
            using (StandInServer server = new StandInServer())
            using (KNmRcesc bridge = server.LoggedIn("ana"))
            {
                server.Restart();
                object l_out;
                // Generic is expected to surface the dropped connection as a COMException instead
                // of logging in again and retrying.
                COMException ex = Assert.Throws<COMException>(() => bridge.Generic(new object[] { "a" }, out l_out));
                Assert.EndsWith(Inactivity, ex.Message);
            }
        }

        [Fact]
        public void A_refused_login_on_reconnect_throws_the_server_text()
        {
            using (StandInServer server = new StandInServer())
            using (KNmRcesc bridge = server.LoggedIn(""))
            {
                server.Restart();
                object l_out;
                string l_error;
                COMException ex = Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "SELECT 1" }, out l_out, out l_error));
                Assert.Equal("Login refused: no user", ex.Message);
            }
        }
    }
}
