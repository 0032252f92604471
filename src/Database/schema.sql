-- Tables of DBEntities, made by tools/gen_edmx.py.

CREATE TABLE "database_firewall_rules" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE "tblH_Admin_Login" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE "tblH_Admin_OTP" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE "tblH_API_Log" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Type" nvarchar,
    "Request" nvarchar,
    "RequestDate" datetime,
    "Response" nvarchar,
    "ResponseDate" datetime
);

CREATE TABLE "tblH_Company_Merchant_Commission" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "CommissionID" nvarchar,
    "PayloadBefore" nvarchar,
    "PayloadAfter" nvarchar,
    "DateUpdated" datetime,
    "UpdatedBy" nvarchar
);

CREATE TABLE "tblH_Partner_Webhook" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Type" nvarchar,
    "Header" nvarchar,
    "Request" nvarchar,
    "RequestDate" datetime,
    "Response" nvarchar,
    "ResponseDate" datetime
);

CREATE TABLE "tblH_Partner_Webhook_ID" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Type" nvarchar,
    "Header" nvarchar,
    "TXID" nvarchar,
    "Request" nvarchar,
    "RequestDate" datetime
);

CREATE TABLE "tblH_User_Login" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "LoginID" nvarchar,
    "UserID" nvarchar,
    "Code" nvarchar,
    "DateCreated" datetime,
    "DateExpired" datetime,
    "isVerify" int
);

CREATE TABLE "tblH_User_Merchant_Balance" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "CompanyID" nvarchar,
    "MerchantID" nvarchar,
    "BalanceID" nvarchar,
    "TransactionID" nvarchar,
    "Type" nvarchar,
    "BalancePrevious" decimal,
    "Amount" decimal,
    "Commision" decimal,
    "CommisionInPercentage" real,
    "GasFee" decimal,
    "NetworkFee" decimal,
    "Balance" decimal,
    "BalanceHold" decimal,
    "CreatedDate" datetime,
    "Status" nvarchar
);

CREATE TABLE "tblH_User_OTP" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Code" nvarchar,
    "DateCreated" datetime,
    "DateExpired" datetime,
    "isVerify" int,
    "MerchantID" nvarchar,
    "Name" nvarchar,
    "OTPID" nvarchar,
    "Param1" nvarchar,
    "UserID" nvarchar
);

CREATE TABLE "tblH_User_Register" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "RegisterID" nvarchar,
    "UserID" nvarchar,
    "Code" nvarchar,
    "DateCreated" datetime,
    "DateExpired" datetime,
    "isVerify" int
);

CREATE TABLE "tblH_Wallet_Asset_Fireblocks" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "FireblocksWalletID" nvarchar,
    "Coin" nvarchar,
    "Address" nvarchar,
    "isActive" integer,
    "DateCreated" datetime,
    "Payload" nvarchar
);

CREATE TABLE "tblM_Address_Dynamic" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "AddressID" nvarchar,
    "LiminalWalletID" integer,
    "FireblocksWalletID" nvarchar,
    "CoinID" nvarchar,
    "Coin" nvarchar,
    "AddressType" nvarchar,
    "Address" nvarchar,
    "Path" integer,
    "Fullpath" nvarchar,
    "DateCreated" datetime,
    "isActive" int,
    "isInUse" int,
    "isFreeze" int,
    "DateFreezeRelease" datetime,
    "Param1" nvarchar,
    "Param2" nvarchar,
    "Param3" nvarchar
);

CREATE TABLE "tblM_Address_Static" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "AddressID" nvarchar,
    "CompanyID" nvarchar,
    "MerchantID" nvarchar,
    "LiminalWalletID" integer,
    "FireblocksWalletID" nvarchar,
    "CoinID" nvarchar,
    "Coin" nvarchar,
    "AddressType" nvarchar,
    "Address" nvarchar,
    "Label" nvarchar,
    "PartnerReferenceID" nvarchar,
    "Path" integer,
    "Fullpath" nvarchar,
    "DateCreated" datetime,
    "CreatedBy" nvarchar,
    "isActive" int,
    "Param1" nvarchar,
    "Param2" nvarchar,
    "Param3" nvarchar
);

CREATE TABLE "tblM_Admin" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "AdminID" nvarchar,
    "Email" nvarchar,
    "isActive" int,
    "isBanned" int,
    "isVerified" int,
    "Password" nvarchar
);

CREATE TABLE "tblM_Admin_Role" (
    "RoleID" nvarchar NOT NULL PRIMARY KEY,
    "Role" nvarchar,
    "DateCreated" datetime,
    "CreatedBy" nvarchar,
    "isActive" int,
    "DeletedBy" nvarchar,
    "DateDeleted" datetime
);

CREATE TABLE "tblM_Assets_Fireblocks" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "FireblocksID" nvarchar,
    "Name" nvarchar,
    "Type" nvarchar,
    "ContractAddress" nvarchar,
    "NativeAsset" nvarchar,
    "Decimals" integer,
    "NetworkFee" decimal,
    "isAvailable" integer,
    "isActive" integer,
    "DateCreated" datetime,
    "Payload" nvarchar
);

CREATE TABLE "tblM_Coin" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "CoinID" nvarchar,
    "ChainName" nvarchar,
    "ParentName" nvarchar,
    "Symbol" nvarchar,
    "Withdrawal" nvarchar,
    "Deposit" nvarchar,
    "isHaveToken" int,
    "Network" nvarchar,
    "isActive" int,
    "isAvailable" int,
    "ImageURL" nvarchar,
    "NetworkFee" decimal,
    "FireblocksID" nvarchar
);

CREATE TABLE "tblM_Coin_BSC_Token" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "TokenID" nvarchar,
    "Name" nvarchar,
    "Symbol" nvarchar,
    "Coin" nvarchar,
    "Type" nvarchar,
    "Address" nvarchar,
    "isActive" int,
    "isAvailable" int,
    "ImageURL" nvarchar,
    "NetworkFee" decimal,
    "FireblocksID" nvarchar
);

CREATE TABLE "tblM_Coin_CARDANO_Token" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Address" nvarchar,
    "Coin" nvarchar,
    "ImageURL" nvarchar,
    "isActive" int,
    "Name" nvarchar,
    "NetworkFee" decimal,
    "Symbol" nvarchar,
    "TokenID" nvarchar,
    "Type" nvarchar
);

CREATE TABLE "tblM_Coin_ETH_Token" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "TokenID" nvarchar,
    "Name" nvarchar,
    "Symbol" nvarchar,
    "Coin" nvarchar,
    "Type" nvarchar,
    "Address" nvarchar,
    "isActive" int,
    "isAvailable" int,
    "ImageURL" nvarchar,
    "NetworkFee" decimal,
    "FireblocksID" nvarchar
);

CREATE TABLE "tblM_Coin_POLYGON_Token" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Address" nvarchar,
    "Coin" nvarchar,
    "ImageURL" nvarchar,
    "isActive" int,
    "Name" nvarchar,
    "NetworkFee" decimal,
    "Symbol" nvarchar,
    "TokenID" nvarchar,
    "Type" nvarchar
);

CREATE TABLE "tblM_Coin_SOL_Token" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "TokenID" nvarchar,
    "Name" nvarchar,
    "Symbol" nvarchar,
    "Coin" nvarchar,
    "Type" nvarchar,
    "Address" nvarchar,
    "isActive" int,
    "isAvailable" int,
    "ImageURL" nvarchar,
    "NetworkFee" decimal,
    "FireblocksID" nvarchar
);

CREATE TABLE "tblM_Coin_TRON_Token" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "TokenID" nvarchar,
    "Name" nvarchar,
    "Symbol" nvarchar,
    "Coin" nvarchar,
    "Type" nvarchar,
    "Address" nvarchar,
    "isActive" int,
    "isAvailable" int,
    "ImageURL" nvarchar,
    "NetworkFee" decimal,
    "FireblocksID" nvarchar
);

CREATE TABLE "tblM_Company" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "CompanyID" nvarchar,
    "DateCreated" datetime,
    "isActive" int,
    "isBanned" int,
    "isVerified" int,
    "Name" nvarchar
);

CREATE TABLE "tblM_Company_API" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "CompanyID" nvarchar,
    "MerchantID" nvarchar,
    "APIKey" nvarchar,
    "SecretKey" nvarchar,
    "DateCreated" datetime,
    "CreatedBy" nvarchar,
    "isActive" int,
    "DateExpired" datetime,
    "DateUpdated" datetime
);

CREATE TABLE "tblM_Company_Merchant" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "CompanyID" nvarchar,
    "MerchantID" nvarchar,
    "MerchantName" nvarchar,
    "MerchantDesc" nvarchar,
    "CallbackURL" nvarchar,
    "CallbackSigningKey" nvarchar,
    "isActive" int,
    "DateCreated" datetime,
    "CreatedBy" nvarchar,
    "DateUpdated" datetime,
    "DateDeleted" datetime
);

CREATE TABLE "tblM_Company_Merchant_Address" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Address" nvarchar,
    "AddressID" nvarchar,
    "Coin" nvarchar,
    "CoinID" nvarchar,
    "CompanyID" nvarchar,
    "CreatedBy" nvarchar,
    "DateCreated" datetime,
    "DeletedBy" nvarchar,
    "isActive" int,
    "MerchantID" nvarchar,
    "Network" nvarchar,
    "Param1" nvarchar
);

CREATE TABLE "tblM_Company_Merchant_Balance" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "BalanceID" nvarchar,
    "CompanyID" nvarchar,
    "MerchantID" nvarchar,
    "CoinID" nvarchar,
    "isToken" int,
    "TokenID" nvarchar,
    "Symbol" nvarchar,
    "Coin" nvarchar,
    "Token" nvarchar,
    "Type" nvarchar,
    "Currency" nvarchar,
    "Balance" decimal,
    "isActive" int,
    "DateCreated" datetime,
    "CreatedBy" nvarchar,
    "DateUpdated" datetime,
    "CoinImageURL" nvarchar,
    "TokenImageURL" nvarchar,
    "FireblocksAssetID" nvarchar
);

CREATE TABLE "tblM_Company_Merchant_Commission" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "CommisionID" nvarchar,
    "Commission" real,
    "CompanyID" nvarchar,
    "DateCreated" datetime,
    "MerchantID" nvarchar
);

CREATE TABLE "tblM_Company_Merchant_Customer" (
    "CustomerID" nvarchar NOT NULL PRIMARY KEY,
    "MerchantID" nvarchar,
    "CustomerName" nvarchar,
    "CustomerEmail" nvarchar,
    "CustomerDesc" nvarchar,
    "InvoicePrefix" nvarchar,
    "InvoiceSequence" int,
    "InvoiceSequenceCount" int,
    "isStaticAdress" int,
    "isCustodial" int,
    "isActive" int,
    "DateCreated" datetime,
    "CreatedBy" nvarchar,
    "DateUpdated" datetime,
    "DateDeleted" datetime
);

CREATE TABLE "tblM_Company_Merchant_Customer_Address" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "AddressID" nvarchar,
    "CompanyID" nvarchar,
    "MerchantID" nvarchar,
    "CustomerID" nvarchar,
    "CoinID" nvarchar,
    "Coin" nvarchar,
    "LiminalWalletID" integer,
    "FireblocksWalletID" nvarchar,
    "AddressType" nvarchar,
    "Address" nvarchar,
    "Path" integer,
    "Fullpath" nvarchar,
    "DateCreated" datetime,
    "CreatedBy" nvarchar,
    "isActive" int,
    "Param1" nvarchar,
    "Param2" nvarchar,
    "Param3" nvarchar,
    "FireblocksAssetID" nvarchar
);

CREATE TABLE "tblM_Company_Merchant_Payment_Availability" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "PaymentID" nvarchar,
    "CompanyID" nvarchar,
    "MerchantID" nvarchar,
    "CoinID" nvarchar,
    "isToken" int,
    "TokenID" nvarchar,
    "Symbol" nvarchar,
    "Coin" nvarchar,
    "Token" nvarchar,
    "Type" nvarchar,
    "isActive" int,
    "TransferThreshold" decimal,
    "DateCreated" datetime,
    "CreatedBy" nvarchar,
    "DateUpdated" datetime,
    "CoinImageURL" nvarchar,
    "TokenImageURL" nvarchar,
    "FireblocksAssetID" nvarchar,
    "FireblocksWalletID" nvarchar
);

CREATE TABLE "tblM_Company_Merchant_Product" (
    "ProductID" nvarchar NOT NULL PRIMARY KEY,
    "MerchantID" nvarchar,
    "ProductName" nvarchar,
    "ProductDesc" nvarchar,
    "PaymentID" nvarchar,
    "Currency" nvarchar,
    "Price" decimal,
    "PriceInUSDT" decimal,
    "ImageURL" nvarchar,
    "isActive" int,
    "Sold" int,
    "DateCreated" datetime,
    "CreatedBy" nvarchar,
    "DateUpdated" datetime,
    "DateDeleted" datetime
);

CREATE TABLE "tblM_Company_Merchant_Product_Price" (
    "PriceID" nvarchar NOT NULL PRIMARY KEY,
    "ProductID" nvarchar,
    "PaymentID" nvarchar,
    "MerchantID" nvarchar,
    "Price" decimal,
    "isActive" int,
    "DateCreated" datetime,
    "CreatedBy" nvarchar,
    "DateUpdated" datetime,
    "DateDeleted" datetime
);

CREATE TABLE "tblM_Company_Merchant_Transfer_Threshold" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "BalanceID" nvarchar,
    "CompanyID" nvarchar,
    "MerchantID" nvarchar,
    "CoinID" nvarchar,
    "isToken" int,
    "TokenID" nvarchar,
    "Symbol" nvarchar,
    "Coin" nvarchar,
    "Token" nvarchar,
    "Type" nvarchar,
    "Currency" nvarchar,
    "Threshold" decimal,
    "isActive" int,
    "DateCreated" datetime,
    "CreatedBy" nvarchar,
    "DateUpdated" datetime,
    "CoinImageURL" nvarchar,
    "TokenImageURL" nvarchar
);

CREATE TABLE "tblM_Network" (
    "NetworkID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Network" nvarchar,
    "isActive" int,
    "isAvailable" int
);

CREATE TABLE "tblM_Setting_Address_Path" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Coin" nvarchar,
    "LatestPathIndex" int,
    "LiminalWalletID" integer
);

CREATE TABLE "tblM_Setting_Counter" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Value" int
);

CREATE TABLE "tblM_Setting_Time" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Name" nvarchar,
    "Value" real
);

CREATE TABLE "tblM_User" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "BannedBy" nvarchar,
    "CompanyID" nvarchar,
    "DateBanned" datetime,
    "Email" nvarchar,
    "FirstName" nvarchar,
    "isActive" int,
    "isBanned" int,
    "isVerified" int,
    "LastName" nvarchar,
    "Password" nvarchar,
    "RoleID" nvarchar,
    "UserID" nvarchar
);

CREATE TABLE "tblM_User_2FA" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "UserID" nvarchar,
    "AccountKey" nvarchar,
    "ManualEntryKey" nvarchar,
    "isActive" int,
    "DateCreated" datetime
);

CREATE TABLE "tblM_User_Role" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "RoleID" nvarchar,
    "Role" nvarchar,
    "Description" nvarchar,
    "isActive" int,
    "DateCreated" datetime,
    "CreatedBy" nvarchar
);

CREATE TABLE "tblM_Wallet" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "WalletID" nvarchar,
    "LiminalWalletID" integer,
    "FireblocksWalletID" nvarchar,
    "Name" nvarchar,
    "BalanceString" nvarchar,
    "Balance" real,
    "SpendableBalanceString" nvarchar,
    "SpendableBalance" real,
    "Coin" nvarchar,
    "Chain" nvarchar,
    "ParentChain" nvarchar,
    "Symbol" nvarchar,
    "Keys" nvarchar,
    "Address" nvarchar,
    "isCanCreateAddress" int,
    "Type" nvarchar,
    "isActive" integer,
    "DateCreated" datetime,
    "Payload" nvarchar
);

CREATE TABLE "tblT_Admin_ForgotPassword" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE "tblT_Consolidate" (
    "ConsolidateID" nvarchar,
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "TransactionID" nvarchar,
    "TxType" nvarchar,
    "Status" int,
    "WalletID" nvarchar,
    "Type" int,
    "Chain" nvarchar,
    "Timestamp" datetime,
    "TransactionSequenceID" integer,
    "SequenceID" nvarchar,
    "Identifier" nvarchar,
    "TxNonce" nvarchar,
    "Amount" nvarchar,
    "FromAddress" nvarchar,
    "DestinationAddress" nvarchar,
    "Asset" nvarchar,
    "USDAmount" decimal,
    "BaseGasFees" decimal,
    "MaxFeesPerGas" decimal,
    "MaxPriorityFeeGas" real,
    "LessBaseGasFees" decimal,
    "MaxTransactionFees" decimal,
    "BlockNumber" integer,
    "Memo" nvarchar,
    "Raw" nvarchar
);

CREATE TABLE "tblT_Invoice" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "UUID" nvarchar,
    "InvoiceID" nvarchar,
    "CompanyID" nvarchar,
    "MerchantID" nvarchar,
    "BalanceID" nvarchar,
    "CustomerID" nvarchar,
    "isSendEmail" int,
    "PaymentID" nvarchar,
    "PaymentType" nvarchar,
    "CoinID" nvarchar,
    "Coin" nvarchar,
    "isToken" int,
    "TokenID" nvarchar,
    "Token" nvarchar,
    "Symbol" nvarchar,
    "NetworkType" nvarchar,
    "AddressID" nvarchar,
    "Address" nvarchar,
    "isFiatBase" int,
    "FiatCurrency" nvarchar,
    "ExchangeRate" decimal,
    "Currency" nvarchar,
    "Subtotal" decimal,
    "isDiscountFixed" int,
    "Discount" decimal,
    "DiscountInPercentage" real,
    "isTaxFixed" int,
    "Tax" decimal,
    "TaxInPercentage" real,
    "Total" decimal,
    "TotalConversion" decimal,
    "Remaining" decimal,
    "Commision" decimal,
    "CommisionInPercentage" real,
    "NetworkFee" decimal,
    "TotalReceive" decimal,
    "isActive" int,
    "isPaid" int,
    "StatusMessage" nvarchar,
    "Status" nvarchar,
    "Notes" nvarchar,
    "DateCreated" datetime,
    "CreatedBy" nvarchar,
    "DateModified" datetime,
    "DateExpired" datetime,
    "PartnerReferenceID" nvarchar,
    "PaymentURL" nvarchar,
    "ReceiptURL" nvarchar,
    "isConsolidate" int,
    "TokenImageURL" nvarchar,
    "CoinImageURL" nvarchar,
    "Description" nvarchar,
    "VendorReferenceID" nvarchar,
    "VendorName" nvarchar,
    "VendorAssetID" nvarchar,
    "Param1" nvarchar,
    "Param2" nvarchar,
    "Param3" nvarchar,
    "Param4" nvarchar,
    "Param5" nvarchar
);

CREATE TABLE "tblT_Invoice_Payment" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Amount" decimal,
    "ExternalAddress" nvarchar,
    "InvoiceID" nvarchar,
    "ReceiptURL" nvarchar,
    "VendorName" nvarchar
);

CREATE TABLE "tblT_Invoice_Product" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "InvoiceID" nvarchar,
    "ProductID" nvarchar,
    "Currency" nvarchar,
    "Price" decimal,
    "Quantity" int,
    "isDiscountFixed" int,
    "Discount" decimal,
    "DiscountInPercentage" real,
    "isTaxFixed" int,
    "Tax" decimal,
    "TaxInPercentage" real,
    "Commision" decimal,
    "CommisionInPercentage" real,
    "NetworkFee" decimal,
    "Total" decimal,
    "Notes" nvarchar,
    "DateCreated" datetime,
    "CreatedBy" nvarchar,
    "DateModified" datetime,
    "DateExpired" datetime,
    "Param1" nvarchar,
    "Param2" nvarchar,
    "Param3" nvarchar
);

CREATE TABLE "tblT_PaymentLink" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "UUID" nvarchar,
    "PaymentLinkID" nvarchar,
    "CompanyID" nvarchar,
    "MerchantID" nvarchar,
    "BalanceID" nvarchar,
    "PaymentID" nvarchar,
    "PaymentType" nvarchar,
    "LinkType" nvarchar,
    "CoinID" nvarchar,
    "Coin" nvarchar,
    "isToken" int,
    "TokenID" nvarchar,
    "Token" nvarchar,
    "Symbol" nvarchar,
    "NetworkType" nvarchar,
    "Product" nvarchar,
    "ProductDesc" nvarchar,
    "Currency" nvarchar,
    "isPriceRange" int,
    "PriceMinimum" decimal,
    "Price" decimal,
    "PriceMaximum" decimal,
    "isActive" int,
    "isPaid" int,
    "StatusMessage" nvarchar,
    "Status" nvarchar,
    "Notes" nvarchar,
    "DateCreated" datetime,
    "CreatedBy" nvarchar,
    "DateModified" datetime,
    "DateExpired" datetime,
    "isCollectEmail" int,
    "isCollectPhone" int,
    "MaxPaymentCount" int,
    "PaymentCount" int,
    "ButtonToAction" nvarchar,
    "PostPaymentMessage" nvarchar,
    "PartnerReferenceID" nvarchar,
    "PaymentURL" nvarchar,
    "TokenImageURL" nvarchar,
    "CoinImageURL" nvarchar,
    "Description" nvarchar,
    "VendorReferenceID" nvarchar,
    "Param1" nvarchar,
    "Param2" nvarchar,
    "Param3" nvarchar,
    "VendorName" nvarchar,
    "VendorAssetID" nvarchar
);

CREATE TABLE "tblT_PaymentLink_Transaction" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "CompanyID" nvarchar,
    "DateCreated" datetime,
    "isPaid" int,
    "PaymentLinkID" nvarchar,
    "Status" nvarchar,
    "Total" decimal
);

CREATE TABLE "tblT_Transaction" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Address" nvarchar,
    "AddressID" nvarchar,
    "Amount" decimal,
    "BalanceID" nvarchar,
    "Coin" nvarchar,
    "CoinID" nvarchar,
    "CoinImageURL" nvarchar,
    "Commision" decimal,
    "CommisionInPercentage" real,
    "CompanyID" nvarchar,
    "CreatedBy" nvarchar,
    "Currency" nvarchar,
    "DateCreated" datetime,
    "DateExpired" datetime,
    "DateModified" datetime,
    "isActive" int,
    "isConsolidate" int,
    "isPaid" int,
    "isToken" int,
    "MerchantID" nvarchar,
    "NetworkFee" decimal,
    "NetworkType" nvarchar,
    "Param1" nvarchar,
    "Param2" nvarchar,
    "Param3" nvarchar,
    "PartnerReferenceID" nvarchar,
    "PaymentType" nvarchar,
    "ReceiptURL" nvarchar,
    "Remaining" decimal,
    "Status" nvarchar,
    "StatusMessage" nvarchar,
    "Symbol" nvarchar,
    "Token" nvarchar,
    "TokenID" nvarchar,
    "TokenImageURL" nvarchar,
    "Total" decimal,
    "TransactionID" nvarchar,
    "VendorAssetID" nvarchar,
    "VendorName" nvarchar
);

CREATE TABLE "tblT_Transaction_Payment" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Amount" decimal,
    "ExternalAddress" nvarchar,
    "ReceiptURL" nvarchar,
    "TransactionHash" nvarchar,
    "TransactionID" nvarchar
);

CREATE TABLE "tblT_Transaction_Webhook" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "CompanyID" nvarchar,
    "Data" nvarchar,
    "DateSent" datetime,
    "isSent" int,
    "MerchantID" nvarchar,
    "PaymentType" nvarchar,
    "Remarks" nvarchar,
    "Response" nvarchar,
    "Status" nvarchar,
    "TransactionID" nvarchar,
    "URL" nvarchar,
    "WebhookID" nvarchar
);

CREATE TABLE "tblT_Transfer" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Address" nvarchar,
    "Amount" decimal,
    "ApprovedBy" nvarchar,
    "BalanceID" nvarchar,
    "Coin" nvarchar,
    "CoinID" nvarchar,
    "CoinImageURL" nvarchar,
    "Commision" decimal,
    "CommisionInPercentage" real,
    "CompanyID" nvarchar,
    "CreatedBy" nvarchar,
    "Currency" nvarchar,
    "DateApproved" datetime,
    "DateCreated" datetime,
    "DateModified" datetime,
    "Description" nvarchar,
    "GasFee" decimal,
    "isActive" int,
    "isFeeIncluded" int,
    "isNeedApproval" int,
    "isToken" int,
    "isTransferred" int,
    "MerchantID" nvarchar,
    "NetworkFee" decimal,
    "NetworkType" nvarchar,
    "Param1" nvarchar,
    "Param2" nvarchar,
    "Param3" nvarchar,
    "Param4" nvarchar,
    "Param5" nvarchar,
    "PartnerReferenceID" nvarchar,
    "ReceiptURL" nvarchar,
    "Status" nvarchar,
    "StatusMessage" nvarchar,
    "Symbol" nvarchar,
    "Token" nvarchar,
    "TokenID" nvarchar,
    "TokenImageURL" nvarchar,
    "Total" decimal,
    "TransferID" nvarchar,
    "VendorAssetID" nvarchar,
    "VendorName" nvarchar,
    "VendorReferenceID" nvarchar
);

CREATE TABLE "tblT_User_ForgotPassword" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "ForgotPasswordID" nvarchar,
    "UserID" nvarchar,
    "Code" nvarchar,
    "DateCreated" datetime,
    "DateExpired" datetime,
    "isVerify" int,
    "Password" nvarchar
);

CREATE TABLE "tblT_Wallet_Witdrawal_Consolidate" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE "tblT_Webhook" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE "tblT_Webhook_Input" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE "tblT_Webhook_Output" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE "tblT_Webhook_Wallet" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE "tblT_Withdraw" (
    "ID" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Address" nvarchar,
    "AddressID" nvarchar,
    "Amount" decimal,
    "ApprovedBy" nvarchar,
    "BalanceID" nvarchar,
    "Coin" nvarchar,
    "CoinID" nvarchar,
    "CoinImageURL" nvarchar,
    "Commision" decimal,
    "CommisionInPercentage" real,
    "CompanyID" nvarchar,
    "CreatedBy" nvarchar,
    "Currency" nvarchar,
    "DateApproved" datetime,
    "DateCreated" datetime,
    "DateModified" datetime,
    "Description" nvarchar,
    "GasFee" decimal,
    "isActive" int,
    "isToken" int,
    "isTransferred" int,
    "MerchantID" nvarchar,
    "NetworkFee" decimal,
    "NetworkType" nvarchar,
    "Param1" nvarchar,
    "Param2" nvarchar,
    "Param3" nvarchar,
    "Param4" nvarchar,
    "Param5" nvarchar,
    "PartnerReferenceID" nvarchar,
    "ReceiptURL" nvarchar,
    "Status" nvarchar,
    "StatusMessage" nvarchar,
    "Symbol" nvarchar,
    "Token" nvarchar,
    "TokenID" nvarchar,
    "TokenImageURL" nvarchar,
    "Total" decimal,
    "VendorAssetID" nvarchar,
    "VendorName" nvarchar,
    "VendorReferenceID" nvarchar,
    "WithdrawID" nvarchar
);
