// Stand-in for the application server, a host that can't be had here. It serves
// IDataBridgeService over net.tcp on localhost and answers from what each session sends it: no
// database, no SQL is run.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using RemoteDataBridge.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class DataBridgeService : IDataBridgeService
    {
        string user;
        string company;
        readonly Dictionary<string, object> kept = new Dictionary<string, object>();

        static void Log(string operation, params object[] values)
        {
            List<string> texts = new List<string>();
            foreach (object value in values) texts.Add(Show(value));
            Console.WriteLine(operation + " " + string.Join(" ", texts));
        }

        static string Show(object value)
        {
            object[] items = value as object[];
            if (items == null) return value == null ? "null" : value.ToString();
            List<string> texts = new List<string>();
            foreach (object item in items) texts.Add(Show(item));
            return "{" + string.Join(",", texts) + "}";
        }

        void RequireLogin()
        {
            if (user == null) throw new FaultException("The session has not logged in");
        }

        static string First(object[] items)
        {
            return items == null || items.Length == 0 || items[0] == null ? "" : items[0].ToString();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("ProgramLogin", pDataIN);
            pDataOUT = null;
            if (First(pDataIN) == "")
            {
                pStError = "Login refused: no user";
                return 1;
            }
            user = First(pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            RequireLogin();
            Log("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            kept[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RequireLogin();
            Log("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            kept[ProviderName] = Params;
            RecsOut = Params == null ? 0 : Params.Length;
            return Params;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            RequireLogin();
            Log("AS_DataRequest", ProviderName, Data);
            kept[ProviderName] = Data;
            return Data;
        }

        public object AS_GetProviderNames()
        {
            RequireLogin();
            Log("AS_GetProviderNames");
            return string.Join(",", kept.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            RequireLogin();
            Log("AS_GetParams", ProviderName);
            object l_params;
            kept.TryGetValue(ProviderName, out l_params);
            return l_params;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            RequireLogin();
            Log("AS_RowRequest", ProviderName, Row, RequestType);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            RequireLogin();
            Log("AS_Execute", ProviderName, CommandText, Params);
            kept[ProviderName] = Params;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            RequireLogin();
            Log("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN == null ? 0 : pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            RequireLogin();
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            RequireLogin();
            Log("ActualizarSalidas", pStCodProg, user);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            RequireLogin();
            Log("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = new object[pArrPrograma == null ? 0 : pArrPrograma.Length];
            for (int i = 0; i < pDataOUT.Length; i++)
                pDataOUT[i] = "/" + pStCodUsua + "/" + pArrPrograma[i];
        }

        public int GenerarRMT(object[] pDataIN)
        {
            RequireLogin();
            Log("GenerarRMT", pDataIN);
            return pDataIN == null ? 0 : pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            RequireLogin();
            company = First(pDataIN);
            Log("AsignaEmpresa", company);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            RequireLogin();
            Log("EjecutarSQL", pDataIN);
            pDataOUT = null;
            if (First(pDataIN) == "")
            {
                pStError = "No SQL statement";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            ServiceHost host = new ServiceHost(typeof(DataBridgeService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IDataBridgeService), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + args[0] + "/");
            KactusDiscovery.KnownTypesSerializerBehavior.Apply(endpoint.Contract);
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            host.Open();
            Console.WriteLine("listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
