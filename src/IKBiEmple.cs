/*
 * Declares the COM-visible dual interface, fixed by its GUID, through which COM clients set the
 * service address, log in and call the server operations. The object-typed parameters take variant
 * data that KBiEmple casts to object[] before forwarding it to the WCF contract.
 */
using System;
using System.Runtime.InteropServices;


namespace KBiEmpleBD {
    [ComVisible(true)]
    [Guid("F2EFE2F7-752C-4937-AF4F-B675C84657BC")]
    public interface IKBiEmple {
        /// <summary>
        /// Must be called before any other member, because the implementation creates the service
        /// channel here and every other member calls through that channel.
        /// </summary>
        void Set_Appserver(string host, string port);
        /// <summary>
        /// Returns the service's result code; the implementation also returns 1, with the timeout
        /// text in p_txtError, when the call times out instead of throwing.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int Localiza(object pDataIn, out object pDataOut, out string pStError);
        int InvocaDll(object pDataIn, out object pDataOut, out string pStError);
        int WsCrepac(object pDataIn, out object pDataOut, out string pStError);
        int ValidarLicencia(object pDataIn, out object pDataOut, out string pStError);

    }
}
