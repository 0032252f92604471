/*
 * Plain property bags with no logic of their own. Some hold filter values, some hold totals and
 * some hold one record each. Nullable members can be left unset, while non-nullable ints and
 * decimals read as 0 when nothing assigns them.
 */
using System;

namespace PribeTec.INT.Model.Service
{
    /// <summary>
    /// Data is a plain string, so a structured result has to travel as text such as JSON. Status is
    /// also text rather than a number or enum.
    /// </summary>
    public class OutputModel
    {
        public string Data { get; set; }
        public string Message { get; set; }
        public string Status { get; set; }
    }

    public class TransactionFilterModel
    {
        public string AddressID { get; set; }
        /// <summary>
        /// Both dates are nullable, so either end of the range can be left unset.
        /// </summary>
        public DateTime? EndDate { get; set; }
        public string LinkType { get; set; }
        public string MerchantID { get; set; }
        public DateTime? StartDate { get; set; }
        public string Status { get; set; }
    }

    public class PaymentDataModel
    {
        public int PaymentArchived { get; set; }
        public int PaymentCompleted { get; set; }
        public int PaymentOngoing { get; set; }
        public int TrxCount { get; set; }
        public decimal USDTCollected { get; set; }
        public decimal USDTOutstanding { get; set; }
    }

    public class AddressFilterModel
    {
        public string Coin { get; set; }
        public string CoinID { get; set; }
        public string CompanyID { get; set; }
        public string MerchantID { get; set; }
    }

    public class BalanceFilterModel
    {
        public string CoinID { get; set; }
        public string CompanyID { get; set; }
        /// <summary>
        /// Here isToken is a bool, but NetworkFeeModel and TransactionModel keep isToken as int?,
        /// so copying between them needs an explicit conversion.
        /// </summary>
        public bool isNotNull { get; set; }
        public bool isToken { get; set; }
        public string MerchantID { get; set; }
    }

    public class MerchantFilterModel
    {
        public string CompanyID { get; set; }
        public string Status { get; set; }
    }

    public class PaymentAvailabilityFilterModel
    {
        public string CoinID { get; set; }
        public bool isToken { get; set; }
        public string MerchantID { get; set; }
        public string Network { get; set; }
    }

    public class NetworkFeeModel
    {
        public string Coin { get; set; }
        public string CoinID { get; set; }
        public int? isToken { get; set; }
        public decimal? NetworkFee { get; set; }
        public string Symbol { get; set; }
        public string Token { get; set; }
        public string TokenID { get; set; }
        public string Type { get; set; }
    }

    public class DashboardAdminModel
    {
        public decimal BTC { get; set; }
        public int DynamicAddressInFreeze { get; set; }
        public int DynamicAddressInUsed { get; set; }
        public int StaticAddressCount { get; set; }
        public int TransactionCompleted { get; set; }
        public decimal USDT { get; set; }
    }

    /// <summary>
    /// Each total is a non-nullable decimal, so a coin that was never assigned reads as 0, the same
    /// as a real zero balance.
    /// </summary>
    public class DashboardBalanceModel
    {
        public decimal Bitcoin { get; set; }
        public decimal Ethereum { get; set; }
        public decimal Polygon { get; set; }
        public decimal Solana { get; set; }
        public decimal Tron { get; set; }
    }

    public class TransactionModel
    {
        public string Address { get; set; }
        public decimal? Amount { get; set; }
        public string Coin { get; set; }
        public string CoinID { get; set; }
        /// <summary>
        /// Commision is decimal but CommisionInPercentage is double, and C# has no implicit
        /// conversion between the two, so arithmetic mixing them needs a cast, e.g. (decimal)1.5
        /// before multiplying it with an amount.
        /// </summary>
        public decimal? Commision { get; set; }
        public double? CommisionInPercentage { get; set; }
        public string Currency { get; set; }
        public DateTime? DateCreated { get; set; }
        public DateTime? DateExpired { get; set; }
        /// <summary>
        /// These flags are int? rather than bool, so each may be null as well as 0, 1 or any other
        /// integer.
        /// </summary>
        public int? isActive { get; set; }
        public int? isPaid { get; set; }
        public int? isToken { get; set; }
        public string NetworkType { get; set; }
        public string PartnerReferenceID { get; set; }
        public string PaymentType { get; set; }
        public string ReceiptURL { get; set; }
        public string Status { get; set; }
        public string StatusMessage { get; set; }
        public string Symbol { get; set; }
        public string Token { get; set; }
        public string TokenID { get; set; }
        public decimal? Total { get; set; }
        public string TransactionID { get; set; }
    }

    public class PasswordChangeModel
    {
        public string Email { get; set; }
        public string NewPassword { get; set; }
        public string OldPassword { get; set; }
    }

    public class UserFilterModel
    {
        public string Status { get; set; }
    }
}
