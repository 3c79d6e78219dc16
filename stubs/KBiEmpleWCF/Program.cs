// Stand-in for the application server, which can't be had here, and for the licence server behind
// it. It hosts the contract ServiceReference.IKBiEmpleWCF at net.tcp://localhost:PORT/KBiEmpleWCF
// and answers each call from the caller's input, writing each call and what it got on its console.
// Usage: KBiEmpleWCF.exe PORT [PROVIDER...]; it runs until it is stopped.
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;

using KBiEmpleBD.ServiceReference;

namespace KBiEmpleWCF {
    // Mono's WCF hands the message of a FaultException on to the caller only with exception details.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KBiEmpleWCF : IKBiEmpleWCF {
        static string[] providers;
        /// <summary>The user logged in on this session.</summary>
        string user;

        static void Main(string[] args) {
            providers = args.Skip(1).ToArray();

            var host = new ServiceHost(typeof(KBiEmpleWCF));
            host.AddServiceEndpoint(typeof(IKBiEmpleWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + args[0] + "/KBiEmpleWCF");
            host.Open();
            Console.WriteLine("listening on port " + args[0] + ", providers: " + string.Join(",", providers));
            Thread.Sleep(Timeout.Infinite);
        }

        static string Log(string call, params object[] got) {
            var text = string.Join("|", got.Select(Show));
            Console.WriteLine(call + " " + text);
            return text;
        }

        static string Show(object value) {
            if (value is object[] array) return "[" + string.Join(",", array.Select(Show)) + "]";
            if (value is byte[] bytes) return Convert.ToBase64String(bytes);
            return Convert.ToString(value);
        }

        /// <summary>The first value of the caller's data, as text; "" where there is none.</summary>
        static string First(object[] data) {
            return Show(data.FirstOrDefault());
        }

        static void Provider(string name) {
            if (!providers.Contains(name)) throw new FaultException("Proveedor desconocido: " + name);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData) {
            Log("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            // A served provider takes the whole delta, so there is no error packet; any other hands
            // the delta back as the records it could not apply.
            ErrorCount = providers.Contains(ProviderName) ? 0 : 1;
            return ErrorCount == 0 ? null : Delta;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData) {
            Provider(ProviderName);
            RecsOut = Count < 0 ? Params.Length : Math.Min(Count, Params.Length);
            return Log("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
        }

        public object AS_DataRequest(string ProviderName, object[] Data) {
            Provider(ProviderName);
            return Log("AS_DataRequest", ProviderName, Data);
        }

        public object AS_GetProviderNames() {
            return Log("AS_GetProviderNames", string.Join(",", providers));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData) {
            Provider(ProviderName);
            return Log("AS_GetParams", ProviderName, OwnerData);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) {
            Provider(ProviderName);
            Log("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) {
            Provider(ProviderName);
            OwnerData = Log("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError) {
            Log("ProgramLogin", pDataIN);
            pDataOUT = pDataIN;
            var name = First(pDataIN);
            if (name == "") {
                pStError = "Usuario vacío";
                return 1;
            }
            user = name;
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT) {
            Log("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor() {
            var now = DateTime.Now;
            Log("BuscarFechaServidor", now);
            return now;
        }

        public void ActualizarSalidas(string pStCodProg) {
            Log("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT) {
            Log("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)(pStParams + "/" + p + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN) {
            Log("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN) {
            Log("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError) {
            Log("EjecutarSQL", user, pDataIN);
            if (First(pDataIN) == "") throw new FaultException("Texto SQL vacío");
            // The answer names the session's user, so a caller can tell on which login it ran.
            pDataOUT = pDataIN.Prepend(user).ToArray();
            pStError = "";
            return 0;
        }

        public int Localiza(object[] pDataIn, out object[] pDataOut, out string pStError) {
            return Answer("Localiza", pDataIn, out pDataOut, out pStError);
        }

        public int InvocaDll(object[] pDataIn, out object[] pDataOut, out string pStError) {
            return Answer("InvocaDll", pDataIn, out pDataOut, out pStError);
        }

        public int WsCrepac(object[] pDataIn, out object[] pDataOut, out string pStError) {
            return Answer("WsCrepac", pDataIn, out pDataOut, out pStError);
        }

        static int Answer(string call, object[] pDataIn, out object[] pDataOut, out string pStError) {
            Log(call, pDataIn);
            pDataOut = pDataIn;
            pStError = "";
            return pDataIn.Length;
        }

        /// <summary>The licence server can't be had, so every licence is refused.</summary>
        public int ValidarLicencia(object[] pDataIn, out object[] pDataOut, out string pStError) {
            Log("ValidarLicencia", pDataIn);
            pDataOut = new object[0];
            pStError = "Licencia no válida: el servidor de licencias la rechazó";
            return 1;
        }
    }
}
