/*
 * WCF contract with one operation, DoWork, which takes no arguments and returns nothing.
 */
using System.ServiceModel;

namespace PribeTec.INT.Script.Service.App.v1
{
    [ServiceContract]
    public interface IWebhookV1Service
    {
        [OperationContract]
        void DoWork();
    }
}
