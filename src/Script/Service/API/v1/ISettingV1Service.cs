/*
 * Declares the merchant settings contract: reading networks, listing payment availability and
 * switching it one record at a time or all at once, reading and updating the webhook, and reading
 * and setting transfer thresholds. Every operation takes a key string first and returns an
 * OutputModel.
 */
using PribeTec.INT.Model.Service;
using System.Web;
using System.ServiceModel;

namespace PribeTec.INT.Script.Service.API.v1
{
    /// <summary>
    /// Interface file is responsible to hold all functions able to be accessed by external connection, including all parameters and return value
    /// </summary>

    [ServiceContract]
    public interface ISettingV1Service
    {

        [OperationContract]
        OutputModel getNetwork(string key);

        [OperationContract]
        OutputModel getPaymentAvailabilityFilter(string key, PaymentAvailabilityFilterModel fil);

        [OperationContract]
        OutputModel setPaymentStatus(string key, tblM_Company_Merchant_Payment_Availability x);

        [OperationContract]
        OutputModel setPaymentStatusAllActive(string key, PaymentAvailabilityFilterModel fil);

        [OperationContract]
        OutputModel setPaymentStatusAllNonActive(string key, PaymentAvailabilityFilterModel fil);

        [OperationContract]
        OutputModel updateWebhook(string key, tblM_Company_Merchant x);

        [OperationContract]
        OutputModel getWebhook(string key);

        /// <summary>
        /// Threshold reads reuse the payment availability filter model, and setTransferThreshold
        /// takes the same availability record type as setPaymentStatus.
        /// </summary>
        [OperationContract]
        OutputModel getTransferThresholdFilter(string key, PaymentAvailabilityFilterModel fil);

        [OperationContract]
        OutputModel setTransferThreshold(string key, tblM_Company_Merchant_Payment_Availability x);

    }

}
