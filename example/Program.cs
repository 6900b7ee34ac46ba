// Plays the COM client: creates the class that ProgId KNmRcescBD.KNmRcesc names, logs in and reads.
// Usage: mono Example.exe HOST PORT USER
using System;

static class Program
{
    static void Main(string[] args)
    {
        using (RemoteDataBridge.KNmRcesc bridge = new RemoteDataBridge.KNmRcesc())
        {
            bridge.Set_Appserver(args[0], args[1]);
            object l_data_out;
            string l_txtError;
            int l_result = bridge.ProgramLogin(new object[] { args[2] }, out l_data_out, out l_txtError);
            Console.WriteLine("ProgramLogin: " + l_result + " " + l_txtError);
            if (l_result != 0) return;

            Console.WriteLine("Server date: " + bridge.BuscarFechaServidor());
            int l_recs;
            object l_params = new object[] { "ACME", 2026 };
            object l_owner = null;
            object[] l_records = (object[])bridge.AS_GetRecords("dspEmpleados", -1, out l_recs, 0, "", ref l_params, ref l_owner);
            Console.WriteLine("AS_GetRecords: " + l_recs + " records: " + string.Join(", ", l_records));
        }
    }
}
