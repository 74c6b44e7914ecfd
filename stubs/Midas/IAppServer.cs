// STAND-IN: replaces the interop assembly of the Midas type library, which can't be had here.
// It holds only the provider interface that KNmPaupcBD.KNmPaupc implements, with the same
// signatures; the desktop client calls these members through COM.
using System;

namespace Midas
{
    public interface IAppServer
    {
        Object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData);
        Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref Object Params, ref Object OwnerData);
        object AS_DataRequest(string ProviderName, Object Data);
        object AS_GetProviderNames();
        object AS_GetParams(string ProviderName, ref Object OwnerData);
        object AS_RowRequest(string ProviderName, Object Row, int RequestType, ref Object OwnerData);
        void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData);
    }
}
