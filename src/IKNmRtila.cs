/*
 * COM-visible interface with a fixed GUID that declares the login, generic data call, server date,
 * SQL execution and related operations a COM client can invoke; KNmRtila implements it by
 * forwarding each call to a WCF service.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmRtilaBD
{
    [ComVisible(true)]
    [Guid("7F0114B6-34DF-4BC8-AFA2-276E9E2C35D5")]
    public interface IKNmRtila
    {
        void Set_Appserver(string servidor, string puerto);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
