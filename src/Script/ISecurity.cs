using System.ServiceModel;

namespace PribeTec.INT.Script
{
    [ServiceContract]
    public interface ISecurity
    {
        [OperationContract]
        void repairInvoicePayment();

        /// <summary>
        /// Only true or false comes back, so a caller cannot tell why a check failed.
        /// </summary>
        [OperationContract]
        bool validateUser(string email, string passw);

        [OperationContract]
        bool validateAdmin(string email, string passw);

        [OperationContract]
        bool validateAPI(string apikey, string seckey);

        [OperationContract]
        string base64Encode(string str);

        [OperationContract]
        string base64Decode(string str);

        [OperationContract]
        string encryptapp(string str);

        [OperationContract]
        string decryptapp(string str);

        [OperationContract]
        string encryptdb(string str);

        [OperationContract]
        string decryptdb(string str);

        [OperationContract]
        string dbtoapp(string str);

        [OperationContract]
        string apptodb(string str);

        [OperationContract]
        void testFireblocks();
    }
}
