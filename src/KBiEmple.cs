/*
 * Exposes a COM object that passes each Midas IAppServer call and each IKBiEmple call to a WCF
 * channel held in com, turning service exceptions into COMException for the COM caller.
 * Set_Appserver creates the channel and must run first, then ProgramLogin logs in. Both store
 * their inputs in fields so that InicializaServer can rebuild the channel and replay the login.
 * Some methods catch a CommunicationException, reconnect through InicializaServer and repeat the
 * call once; the others report the failure, often with the fixed inactivity text in Message.
 * Dispose closes the channel, or aborts it if it has faulted.
 */
using System;
using System.Runtime.InteropServices;

using KactusDiscovery;

namespace KBiEmpleBD {
    /// <summary>
    /// COM clients create the object through the class GUID or the ProgId. AutoDual also exposes
    /// the class's own public members through a generated dual interface, so their signatures are
    /// part of the COM-visible surface.
    /// </summary>
    [Guid("45150700-18A7-4861-B259-6DA60B0123AA")]
    [ComVisible(true)]
    [ProgId("KBiEmpleBD.KBiEmple")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KBiEmple : IKBiEmple, Midas.IAppServer, IDisposable {
        /// <summary>
        /// Placed after the exception type name in the error text for timeouts, and in most
        /// IKBiEmple methods for communication errors too. The IAppServer methods and Generic join
        /// the two with no separator, giving "System.TimeoutException" immediately followed by the
        /// notice, while the later methods put two spaces between them.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

  //Propiedades para relogear
        private ServiceReference.IKBiEmpleWCF com;
        /// <summary>
        /// Login input recorded by every ProgramLogin call, failed ones included, and replayed by
        /// InicializaServer; it remains null until the first login.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Targets for the replayed login's outputs; only g_Txterror is read, as the COMException
        /// text when the relogin returns non-zero.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port from the latest Set_Appserver call, reused unchanged when InicializaServer
        /// reconnects.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Leaves com null, so a service call made before Set_Appserver throws
        /// NullReferenceException, which the general catch clauses report as a COMException.
        /// </summary>
        public KBiEmple() {
        }

        /// <summary>
        /// Rebuilds the channel from the stored host and port, then repeats the stored login
        /// through com. This order matters because the login has to go through the new channel, and
        /// the contract requires a session. A communication failure inside ProgramLogin already
        /// arrives here as a COMException, while a timeout comes back as code 1 and is thrown here
        /// with the timeout text.
        /// </summary>
        private void InicializaServer() {
            Set_Appserver(g_host, g_port);

            // A non-zero login result means the relogin was refused or timed out, so the retry that
            // follows is never attempted.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0) {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Stores the two values before creating the channel so a later reconnect can rebuild an
        /// identical one. The old channel is aborted before it is replaced.
        /// </summary>
        public void Set_Appserver(string host, string port) {
            g_host = host;
            g_port = port;

            // On the first call com is null and there is nothing to abort. Abort is used rather
            // than Close because Close throws on a channel that has faulted.
            if (com != null) {
                ((System.ServiceModel.IClientChannel)com).Abort();
            }

            // The host and port fields are already updated, so if the wrapper throws here, com
            // still refers to the aborted channel.
            this.com = new ServiceWrapper<ServiceReference.IKBiEmpleWCF>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e) {
        }

        #region IAppServer Members

        /// <summary>
        /// Retried once after a communication error, but not after a timeout, when the server may
        /// already have applied the delta. A second failure inside the catch block escapes as the
        /// raw exception, not a COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData) {
            try {
                var ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result becomes DBNull.Value, which COM interop passes as a Null variant
                // rather than an Empty one.
                if (ret == null) {
                    return DBNull.Value;
                } else {
                    return ret;
                }
            } catch (System.ServiceModel.FaultException fEx) {
                // FaultException derives from CommunicationException, so this clause has to stay
                // ahead of the next one. Otherwise a fault returned by the service would trigger a
                // reconnect and a second apply.
                throw new COMException(fEx.Message);
            } catch (System.ServiceModel.CommunicationException cEx) {
                // Reconnects and logs in again, then repeats the apply once with the same
                // arguments.
                InicializaServer();

                var ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (ret == null) {
                    return DBNull.Value;
                } else {
                    return ret;
                }
            } catch (TimeoutException toEx) {
                throw new COMException(toEx.GetType().FullName + Message);
            } catch (Exception ex) {
                // Any other exception, for example an InvalidCastException from the channel, is
                // reported as its type's full name followed directly by its message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Converts Params into the object[] that the contract requires, then calls GetRecords.
        /// Unlike the other IAppServer methods, it reconnects and retries once after a timeout as
        /// well as after a communication error.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData) {
            if (CommandText == null) {
                CommandText = "";
            }

            // Examples of the conversion: a DBNull Params becomes "" and is then wrapped as [""];
            // Params = 7 becomes [7]; an object[] is sent unchanged.
            if (Params is System.DBNull) {
                Params = "";
            }

            object[] parametros;

            if (Params is object[]) {
                parametros = (object[])Params;
            } else {
                parametros = new object[1];
                parametros[0] = Params;
            }

            try {
                var res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);

                // Params is set to "" after each successful call, so any values the service writes
                // back into parametros never reach the caller.
                Params = "";

                return res;
            } catch (System.ServiceModel.FaultException fEx) {
                throw new COMException(fEx.Message);
            } catch (System.ServiceModel.CommunicationException cEx) {
                InicializaServer();

                var res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);

                Params = "";

                return res;
            } catch (TimeoutException toEx) {
                // The retry sends the same parametros array and CommandText that the failed call
                // used.
                InicializaServer();

                var res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);

                Params = "";

                return res;
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data) {
            object[] parametros;

            // This conversion runs outside the try, so Data that is neither DBNull, null nor an
            // object array throws InvalidCastException straight to the caller, without a
            // COMException wrapper.
            if (Data is DBNull) {
                parametros = new object[1];
                parametros[0] = "";
            } else {
                parametros = (object[])Data;
            }

            try {
                return com.AS_DataRequest(ProviderName, parametros);
            } catch (System.ServiceModel.FaultException fEx) {
                throw new COMException(fEx.Message);
            } catch (System.ServiceModel.CommunicationException cEx) {
                // A communication error reconnects and repeats the request once; a failure during
                // that retry leaves the method unwrapped.
                InicializaServer();

                return com.AS_DataRequest(ProviderName, parametros);
            } catch (TimeoutException toEx) {
                throw new COMException(toEx.GetType().FullName + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Takes no arguments to adapt; errors map as in AS_DataRequest, with one reconnect and
        /// retry after a communication error.
        /// </summary>
        public object AS_GetProviderNames() {
            try {
                return com.AS_GetProviderNames();
            } catch (System.ServiceModel.FaultException fEx) {
                throw new COMException(fEx.Message);
            } catch (System.ServiceModel.CommunicationException cEx) {
                InicializaServer();

                return com.AS_GetProviderNames();
            } catch (TimeoutException toEx) {
                throw new COMException(toEx.GetType().FullName + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData goes through as a ref argument; after a communication error, the reconnect and
        /// retry work as in AS_DataRequest.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData) {
            try {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            } catch (System.ServiceModel.FaultException fEx) {
                throw new COMException(fEx.Message);
            } catch (System.ServiceModel.CommunicationException cEx) {
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            } catch (TimeoutException toEx) {
                throw new COMException(toEx.GetType().FullName + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row and RequestType are forwarded without checks; errors map as in the other IAppServer
        /// methods.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) {
            try {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            } catch (System.ServiceModel.FaultException fEx) {
                throw new COMException(fEx.Message);
            } catch (System.ServiceModel.CommunicationException cEx) {
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            } catch (TimeoutException toEx) {
                throw new COMException(toEx.GetType().FullName + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// The only IAppServer method that never reconnects: a communication error is reported with
        /// its own message, and no retry is made.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) {
            try {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            } catch (System.ServiceModel.FaultException fEx) {
                throw new COMException(fEx.Message);
            } catch (System.ServiceModel.CommunicationException cEx) {
                throw new COMException(cEx.Message);
            } catch (TimeoutException toEx) {
                throw new COMException(toEx.GetType().FullName + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        #region IKBiEmple Members
        /// <summary>
        /// Never reconnects by itself, which keeps InicializaServer, the caller that replays it,
        /// from recursing.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError) {
            try {
                // Stored before the call, so a login that fails or times out still replaces the
                // data replayed on the next reconnect.
                g_data_in = p_data_in;
                // A p_data_in that is not an object array fails this cast, and the general catch
                // reports it with only the message, without the type name.
                int IntRes = com.ProgramLogin((object[])p_data_in, out object[] p_DataOut, out p_txtError);
                p_data_out = p_DataOut;
                return IntRes;
            } catch (System.ServiceModel.FaultException fEx) {
                throw new COMException(fEx.Message);
            } catch (System.ServiceModel.CommunicationException cEx) {
                throw new COMException(cEx.Message);
            } catch (TimeoutException toEx) {
                // On timeout the caller gets code 1, a boxed 0 in p_data_out instead of an array,
                // and the timeout text in p_txtError, all without an exception. InicializaServer
                // treats that non-zero code as a refused relogin.
                p_data_out = 0;
                p_txtError = toEx.Message;
                return 1;
            } catch (Exception ex) {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT) {
            object[] IpDataIN;

            // DBNull becomes [""]; the cast in the else branch runs outside the try, as in
            // AS_DataRequest.
            if (pDataIN is System.DBNull) {
                IpDataIN = new object[1];
                IpDataIN[0] = "";
            } else {
                IpDataIN = (object[])pDataIN;
            }

            try {
                int IntRes = com.Generic(IpDataIN, out object[] IpDataOUT);
                pDataOUT = IpDataOUT;

                return IntRes;
            } catch (System.ServiceModel.FaultException fEx) {
                throw new COMException(fEx.Message);
            } catch (System.ServiceModel.CommunicationException cEx) {
                // No retry here: the caller receives the exception's type name followed directly
                // by the inactivity notice.
                throw new COMException(cEx.GetType().FullName + Message);
            } catch (TimeoutException toEx) {
                throw new COMException(toEx.GetType().FullName + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's date without retrying; every error except a fault joins the type
        /// name and the text with two spaces.
        /// </summary>
        public System.DateTime BuscarFechaServidor() {
            try {
                return com.BuscarFechaServidor();
            } catch (System.ServiceModel.FaultException fEx) {
                throw new COMException(fEx.Message);
            } catch (System.ServiceModel.CommunicationException cEx) {
                throw new COMException(cEx.GetType().FullName + "  " + Message);
            } catch (TimeoutException toEx) {
                throw new COMException(toEx.GetType().FullName + "  " + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg) {
            try {
                com.ActualizarSalidas(pStCodProg);
            } catch (System.ServiceModel.FaultException fEx) {
                throw new COMException(fEx.Message);
            } catch (System.ServiceModel.CommunicationException cEx) {
                throw new COMException(cEx.GetType().FullName + "  " + Message);
            } catch (TimeoutException toEx) {
                throw new COMException(toEx.GetType().FullName + "  " + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT) {
            try {
                // The cast runs inside the try, so an argument that is not an array becomes a
                // COMException naming InvalidCastException.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out object[] pDataOut);
                pDataOUT = pDataOut;
            } catch (System.ServiceModel.FaultException fEx) {
                throw new COMException(fEx.Message);
            } catch (System.ServiceModel.CommunicationException cEx) {
                throw new COMException(cEx.GetType().FullName + "  " + Message);
            } catch (TimeoutException toEx) {
                throw new COMException(toEx.GetType().FullName + "  " + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer unchanged; there is no reconnect, and the error text takes
        /// the two-space form.
        /// </summary>
        public int GenerarRMT(object pDataIN) {
            try {
                return com.GenerarRMT((object[])pDataIN);
            } catch (System.ServiceModel.FaultException fEx) {
                throw new COMException(fEx.Message);
            } catch (System.ServiceModel.CommunicationException cEx) {
                throw new COMException(cEx.GetType().FullName + "  " + Message);
            } catch (TimeoutException toEx) {
                throw new COMException(toEx.GetType().FullName + "  " + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns nothing; errors map the same way as in GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN) {
            try {
                com.AsignaEmpresa((object[])pDataIN);
            } catch (System.ServiceModel.FaultException fEx) {
                throw new COMException(fEx.Message);
            } catch (System.ServiceModel.CommunicationException cEx) {
                throw new COMException(cEx.GetType().FullName + "  " + Message);
            } catch (TimeoutException toEx) {
                throw new COMException(toEx.GetType().FullName + "  " + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The only method in this group that reconnects and retries once, after a communication
        /// error; not after a timeout, when the server may already have run the SQL.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError) {
            try {
                var intRes = com.EjecutarSQL((object[])pDataIN, out object[] pDataOut, out pStError);
                pDataOUT = pDataOut;

                return intRes;
            } catch (System.ServiceModel.FaultException fEx) {
                throw new COMException(fEx.Message);
            } catch (System.ServiceModel.CommunicationException cEx) {
                // A COMException from InicializaServer, or any failure of the retried call, leaves
                // the method directly, because an exception raised inside a catch clause is not
                // handled by the clauses next to it.
                InicializaServer();

                var intRes = com.EjecutarSQL((object[])pDataIN, out object[] pDataOut, out pStError);
                pDataOUT = pDataOut;

                return intRes;
            } catch (TimeoutException toEx) {
                throw new COMException(toEx.GetType().FullName + "  " + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Copies the service's output array into pDataOut and returns its code, with no retry.
        /// </summary>
        public int Localiza(object pDataIn, out object pDataOut, out string pStError) {
            try {
                var ret = com.Localiza((object[])pDataIn, out object[] pDataOUt, out pStError);
                pDataOut = pDataOUt;
                return ret;
            } catch (System.ServiceModel.FaultException fEx) {
                throw new COMException(fEx.Message);
            } catch (System.ServiceModel.CommunicationException cEx) {
                throw new COMException(cEx.GetType().FullName + "  " + Message);
            } catch (TimeoutException toEx) {
                throw new COMException(toEx.GetType().FullName + "  " + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Works the same way as Localiza: the cast runs inside the try, the output array is copied
        /// and nothing is retried.
        /// </summary>
        public int InvocaDll(object pDataIn, out object pDataOut, out string pStError) {
            try {
                var ret = com.InvocaDll((object[])pDataIn, out object[] pDataOUt, out pStError);
                pDataOut = pDataOUt;
                return ret;
            } catch (System.ServiceModel.FaultException fEx) {
                throw new COMException(fEx.Message);
            } catch (System.ServiceModel.CommunicationException cEx) {
                throw new COMException(cEx.GetType().FullName + "  " + Message);
            } catch (TimeoutException toEx) {
                throw new COMException(toEx.GetType().FullName + "  " + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Works the same way as Localiza, against the WsCrepac operation.
        /// </summary>
        public int WsCrepac(object pDataIn, out object pDataOut, out string pStError) {
            try {
                var ret = com.WsCrepac((object[])pDataIn, out object[] pDataOUt, out pStError);
                pDataOut = pDataOUt;
                return ret;
            } catch (System.ServiceModel.FaultException fEx) {
                throw new COMException(fEx.Message);
            } catch (System.ServiceModel.CommunicationException cEx) {
                throw new COMException(cEx.GetType().FullName + "  " + Message);
            } catch (TimeoutException toEx) {
                throw new COMException(toEx.GetType().FullName + "  " + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Works the same way as Localiza; the returned code and pStError come straight from the
        /// service.
        /// </summary>
        public int ValidarLicencia(object pDataIn, out object pDataOut, out string pStError) {
            try {
                var ret = com.ValidarLicencia((object[])pDataIn, out object[] pDataOUt, out pStError);
                pDataOut = pDataOUt;
                return ret;
            } catch (System.ServiceModel.FaultException fEx) {
                throw new COMException(fEx.Message);
            } catch (System.ServiceModel.CommunicationException cEx) {
                throw new COMException(cEx.GetType().FullName + "  " + Message);
            } catch (TimeoutException toEx) {
                throw new COMException(toEx.GetType().FullName + "  " + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion

        #region IDisposable Members
        public void Dispose() {
            if (com != null) {
                // A faulted channel is aborted because Close would throw on it; a channel in any
                // other state is closed normally. com is not cleared afterwards.
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted) {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                } else {
                    ((System.ServiceModel.IClientChannel)com).Close();
                }
            }
        }
        #endregion
    }
}
