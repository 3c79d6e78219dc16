using System;
using System.ServiceModel;

namespace KBiEmpleBD.ServiceReference {
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKBiEmpleWCF", SessionMode = System.ServiceModel.SessionMode.Required)]
    public interface IKBiEmpleWCF {
        [OperationContract(Action = "http://kactus/IKBiEmpleWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKBiEmpleWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKBiEmpleWCF/AS_GetRecords", ReplyAction = "http://kactus/IKBiEmpleWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKBiEmpleWCF/AS_DataRequest", ReplyAction = "http://kactus/IKBiEmpleWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKBiEmpleWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKBiEmpleWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKBiEmpleWCF/AS_GetParams", ReplyAction = "http://kactus/IKBiEmpleWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKBiEmpleWCF/AS_RowRequest", ReplyAction = "http://kactus/IKBiEmpleWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKBiEmpleWCF/AS_Execute", ReplyAction = "http://kactus/IKBiEmpleWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKBiEmpleWCF/ProgramLogin", ReplyAction = "http://kactus/IKBiEmpleWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKBiEmpleWCF/Generic", ReplyAction = "http://kactus/IKBiEmpleWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKBiEmpleWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKBiEmpleWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKBiEmpleWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKBiEmpleWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKBiEmpleWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKBiEmpleWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKBiEmpleWCF/GenerarRMT", ReplyAction = "http://kactus/IKBiEmpleWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKBiEmpleWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKBiEmpleWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKBiEmpleWCF/EjecutarSQL", ReplyAction = "http://kactus/IKBiEmpleWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKBiEmpleWCF/Localiza", ReplyAction = "http://kactus/IKBiEmpleWCF/LocalizaResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Localiza(object[] pDataIn, out object[] pDataOut, out string pStError);

        [OperationContract(Action = "http://kactus/IKBiEmpleWCF/InvocaDll", ReplyAction = "http://kactus/IKBiEmpleWCF/InvocaDllResponse")]
        [ServiceKnownType(typeof(object[]))]
        int InvocaDll(object[] pDataIn, out object[] pDataOut, out string pStError);

        [OperationContract(Action = "http://kactus/IKBiEmpleWCF/WsCrepac", ReplyAction = "http://kactus/IKBiEmpleWCF/WsCrepacResponse")]
        [ServiceKnownType(typeof(object[]))]
        int WsCrepac(object[] pDataIn, out object[] pDataOut, out string pStError);

        [OperationContract(Action = "http://kactus/IKBiEmpleWCF/ValidarLicencia", ReplyAction = "http://kactus/IKBiEmpleWCF/ValidarLicenciaResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ValidarLicencia(object[] pDataIn, out object[] pDataOut, out string pStError);

    }
}
