/*
 * WCF contract exposing one operation, Notify, which takes two XML strings.
 */
using System.ServiceModel;

namespace GarvaRo.TFSBuildInspectionModel
{
    [ServiceContract]
    public interface ITFSEventHandlerService
    {
        [OperationContract]
        void Notify(string eventXml, string tfsIdentityXml);
    }
}
