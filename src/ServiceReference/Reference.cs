namespace KNmPaupcBD.ServiceReference {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmPaupcWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKNmPaupcWCF
    {
        
        // CODEGEN: Generar el acuerdo de mensaje como el valor de retorno de la operación no está marcado como obligatorio
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaupcWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmPaupcWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        // CODEGEN: Generar el acuerdo de mensaje como el valor de retorno de la operación no está marcado como obligatorio
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaupcWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmPaupcWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        // CODEGEN: Necesita generar el acuerdo de mensaje como el valor de devolución de esta operación no está marcado como obligatorio.
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaupcWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmPaupcWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaupcWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmPaupcWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        // CODEGEN: Generar el acuerdo de mensaje como el valor de retorno de la operación no está marcado como obligatorio
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaupcWCF/AS_GetParams", ReplyAction="http://kactus/IKNmPaupcWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        // CODEGEN: Generar el acuerdo de mensaje como el valor de retorno de la operación no está marcado como obligatorio
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaupcWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmPaupcWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        // CODEGEN: Necesita generar el acuerdo de mensaje como la funcion no esta marcada como Requerido.
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaupcWCF/AS_Execute", ReplyAction="http://kactus/IKNmPaupcWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        // CODEGEN: Necesita generar el acuerdo de mensaje como el valor de devolución de esta operación no está marcado como obligatorio.
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaupcWCF/ProgramLogin", ReplyAction="http://kactus/IKNmPaupcWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        // CODEGEN: Generar el acuerdo de mensaje como el valor de retorno de la operación no está marcado como obligatorio
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaupcWCF/Generic", ReplyAction="http://kactus/IKNmPaupcWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaupcWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmPaupcWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaupcWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmPaupcWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        // CODEGEN: Necesita generar el acuerdo de mensaje como la funcion no esta marcada como Requerido.
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaupcWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmPaupcWCF/BuscarPathProgramaArregloResponse")]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        // CODEGEN: Necesita generar el acuerdo de mensaje como el valor de devolución de esta operación no está marcado como obligatorio.
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaupcWCF/GenerarRMT", ReplyAction="http://kactus/IKNmPaupcWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);
        
        // CODEGEN: Necesita generar el acuerdo de mensaje como la funcion no esta marcada como Requerido.
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaupcWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmPaupcWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        // CODEGEN: Necesita generar el acuerdo de mensaje como el valor de devolución de esta operación no está marcado como obligatorio.
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPaupcWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmPaupcWCF/EjecutarSQLResponse")]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
