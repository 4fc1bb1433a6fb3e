using System;
using System.ServiceModel;

namespace KNmRtilaBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmRtilaWCF", SessionMode = System.ServiceModel.SessionMode.Required)]
    public interface IKNmRtilaWCF
    {
        [OperationContract(Action = "http://kactus/IKNmRtilaWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmRtilaWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmRtilaWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmRtilaWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmRtilaWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmRtilaWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKNmRtilaWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmRtilaWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmRtilaWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmRtilaWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmRtilaWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmRtilaWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmRtilaWCF/AS_Execute", ReplyAction = "http://kactus/IKNmRtilaWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmRtilaWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmRtilaWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmRtilaWCF/Generic", ReplyAction = "http://kactus/IKNmRtilaWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmRtilaWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmRtilaWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKNmRtilaWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmRtilaWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKNmRtilaWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmRtilaWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmRtilaWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmRtilaWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmRtilaWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmRtilaWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmRtilaWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmRtilaWCF/EjecutarSQLResponse")]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
