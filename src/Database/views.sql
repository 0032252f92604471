-- Views of DBEntities (the vw_ and vwh_ entity sets), built on the tables of schema.sql.

CREATE VIEW "vw_Address_Dynamic" AS
SELECT
    a.ID,
    COALESCE(a.CoinID, c.CoinID) AS CoinID,
    a.DateCreated,
    a.AddressID,
    a.LiminalWalletID,
    a.FireblocksWalletID,
    a.Coin,
    a.AddressType,
    a.Address,
    a.Path,
    a.Fullpath,
    a.isActive,
    a.isInUse,
    a.isFreeze,
    a.DateFreezeRelease,
    a.Param1,
    a.Param2,
    a.Param3
FROM tblM_Address_Dynamic a
LEFT JOIN tblM_Coin c ON lower(c.Symbol) = lower(a.Coin);

CREATE VIEW "vw_Address_Static" AS
SELECT
    a.AddressID,
    a.Coin,
    COALESCE(a.CoinID, c.CoinID) AS CoinID,
    a.CompanyID,
    a.DateCreated,
    a.isActive,
    a.Label,
    a.MerchantID,
    a.PartnerReferenceID,
    a.ID,
    a.LiminalWalletID,
    a.FireblocksWalletID,
    a.AddressType,
    a.Address,
    a.Path,
    a.Fullpath,
    a.CreatedBy,
    a.Param1,
    a.Param2,
    a.Param3
FROM tblM_Address_Static a
LEFT JOIN tblM_Coin c ON lower(c.Symbol) = lower(a.Coin)
WHERE a.AddressID IS NOT NULL;

CREATE VIEW "vw_Admin" AS
SELECT
    a.ID,
    a.AdminID,
    a.Email,
    a.isActive,
    a.isBanned,
    a.isVerified
FROM tblM_Admin a;

CREATE VIEW "vw_Company" AS
SELECT
    c.CompanyID,
    c.DateCreated AS DateJoin,
    c.isActive,
    c.isBanned,
    c.isVerified,
    c.ID,
    c.DateCreated,
    c.Name
FROM tblM_Company c
WHERE c.CompanyID IS NOT NULL;

CREATE VIEW "vw_Company_API" AS
SELECT
    a.ID,
    a.APIKey,
    a.CompanyID,
    a.MerchantID,
    a.DateCreated,
    a.CreatedBy,
    a.isActive,
    a.DateExpired,
    a.DateUpdated
FROM tblM_Company_API a;

CREATE VIEW "vw_Company_Merchant_Address" AS
SELECT
    a.AddressID,
    a.CoinID,
    a.CompanyID,
    a.DateCreated,
    c.isHaveToken AS isTokenSupported,
    a.MerchantID,
    a.ID,
    a.Address,
    a.Coin,
    a.CreatedBy,
    a.DeletedBy,
    a.isActive,
    a.Network,
    a.Param1
FROM tblM_Company_Merchant_Address a
LEFT JOIN tblM_Coin c ON c.CoinID = a.CoinID
WHERE a.AddressID IS NOT NULL
  AND a.isActive = 1
  AND a.DeletedBy IS NULL;

CREATE VIEW "vw_Company_Merchant_Balance" AS
SELECT
    b.Balance,
    b.BalanceID,
    b.CoinID,
    b.CompanyID,
    b.DateCreated,
    b.isActive,
    b.isToken,
    b.MerchantID,
    b.ID,
    b.TokenID,
    b.Symbol,
    b.Coin,
    b.Token,
    b.Type,
    b.Currency,
    b.CreatedBy,
    b.DateUpdated,
    b.CoinImageURL,
    b.TokenImageURL,
    b.FireblocksAssetID
FROM tblM_Company_Merchant_Balance b
WHERE b.BalanceID IS NOT NULL;

CREATE VIEW "vw_Company_Merchant_Commission" AS
SELECT
    c.ID,
    c.CommisionID,
    c.Commission,
    c.MerchantID,
    m.MerchantName,
    c.CompanyID,
    c.DateCreated
FROM tblM_Company_Merchant_Commission c
LEFT JOIN tblM_Company_Merchant m ON m.MerchantID = c.MerchantID;

CREATE VIEW "vw_Customer" AS
SELECT
    m.CompanyID,
    cu.CustomerEmail,
    cu.CustomerID,
    cu.CustomerName,
    cu.DateCreated,
    cu.isActive,
    cu.MerchantID,
    cu.CustomerDesc,
    cu.InvoicePrefix,
    cu.InvoiceSequence,
    cu.InvoiceSequenceCount,
    cu.isStaticAdress,
    cu.isCustodial,
    cu.CreatedBy,
    cu.DateUpdated,
    cu.DateDeleted
FROM tblM_Company_Merchant_Customer cu
LEFT JOIN tblM_Company_Merchant m ON m.MerchantID = cu.MerchantID;

CREATE VIEW "vw_Customer_Address" AS
SELECT
    a.ID,
    a.AddressID,
    a.CompanyID,
    a.MerchantID,
    a.CustomerID,
    a.CoinID,
    a.Coin,
    a.LiminalWalletID,
    a.FireblocksWalletID,
    a.AddressType,
    a.Address,
    a.Path,
    a.Fullpath,
    a.DateCreated,
    a.CreatedBy,
    a.isActive,
    a.Param1,
    a.Param2,
    a.Param3,
    a.FireblocksAssetID
FROM tblM_Company_Merchant_Customer_Address a;

CREATE VIEW "vw_Invoice" AS
SELECT
    i.CompanyID,
    cu.CustomerEmail,
    i.DateCreated,
    i.InvoiceID,
    i.MerchantID,
    i.PartnerReferenceID,
    i.Status,
    i.UUID,
    i.Total,
    i.Currency,
    i.Coin,
    i.Symbol,
    i.Address,
    i.DateExpired,
    i.PaymentURL,
    i.ID,
    i.BalanceID,
    i.CustomerID,
    i.isSendEmail,
    i.PaymentID,
    i.PaymentType,
    i.CoinID,
    i.isToken,
    i.TokenID,
    i.Token,
    i.NetworkType,
    i.AddressID,
    i.isFiatBase,
    i.FiatCurrency,
    i.ExchangeRate,
    i.Subtotal,
    i.isDiscountFixed,
    i.Discount,
    i.DiscountInPercentage,
    i.isTaxFixed,
    i.Tax,
    i.TaxInPercentage,
    i.TotalConversion,
    i.Remaining,
    i.Commision,
    i.CommisionInPercentage,
    i.NetworkFee,
    i.TotalReceive,
    i.isActive,
    i.isPaid,
    i.StatusMessage,
    i.Notes,
    i.CreatedBy,
    i.DateModified,
    i.ReceiptURL,
    i.isConsolidate,
    i.TokenImageURL,
    i.CoinImageURL,
    i.Description,
    i.VendorReferenceID,
    i.VendorName,
    i.VendorAssetID,
    i.Param1,
    i.Param2,
    i.Param3,
    i.Param4,
    i.Param5
FROM tblT_Invoice i
LEFT JOIN tblM_Company_Merchant_Customer cu ON cu.CustomerID = i.CustomerID
WHERE i.InvoiceID IS NOT NULL;

CREATE VIEW "vw_PaymentLink" AS
SELECT
    l.ID,
    l.UUID,
    l.PaymentLinkID,
    l.CompanyID,
    co.Name AS CompanyName,
    l.MerchantID,
    m.MerchantName,
    l.BalanceID,
    l.PaymentID,
    l.PaymentType,
    l.LinkType,
    l.CoinID,
    l.Coin,
    l.isToken,
    l.TokenID,
    l.Token,
    l.Symbol,
    l.NetworkType,
    l.Product,
    l.ProductDesc,
    l.Currency,
    l.isPriceRange,
    l.PriceMinimum,
    l.Price,
    l.PriceMaximum,
    l.isActive,
    l.isPaid,
    l.StatusMessage,
    l.Status,
    l.Notes,
    l.DateCreated,
    l.CreatedBy,
    u.FirstName AS CreatedByFirstName,
    u.LastName AS CreatedByLastName,
    l.DateModified,
    l.DateExpired,
    l.isCollectEmail,
    l.isCollectPhone,
    l.MaxPaymentCount,
    l.PaymentCount,
    l.ButtonToAction,
    l.PostPaymentMessage,
    l.PartnerReferenceID,
    l.PaymentURL,
    l.TokenImageURL,
    l.CoinImageURL,
    l.Description,
    l.Param1,
    l.Param2,
    l.Param3,
    l.VendorReferenceID,
    l.VendorName,
    l.VendorAssetID
FROM tblT_PaymentLink l
LEFT JOIN tblM_Company co ON co.CompanyID = l.CompanyID
LEFT JOIN tblM_Company_Merchant m ON m.MerchantID = l.MerchantID
LEFT JOIN tblM_User u ON u.UserID = l.CreatedBy;

CREATE VIEW "vw_Product" AS
SELECT
    p.ProductID,
    p.MerchantID,
    m.MerchantName,
    m.CompanyID,
    co.Name AS CompanyName,
    p.ProductName,
    p.ProductDesc,
    p.PaymentID,
    pa.CoinID,
    pa.isToken,
    pa.TokenID,
    pa.Symbol,
    pa.Coin,
    pa.Token,
    pa.Type,
    p.Currency,
    p.Price,
    p.PriceInUSDT,
    p.ImageURL,
    p.isActive,
    p.Sold,
    p.DateCreated,
    p.CreatedBy,
    p.DateUpdated,
    p.DateDeleted,
    u.FirstName AS CreatedByFirstName,
    u.LastName AS CreatedByLastName,
    pa.CoinImageURL,
    pa.TokenImageURL
FROM tblM_Company_Merchant_Product p
LEFT JOIN tblM_Company_Merchant m ON m.MerchantID = p.MerchantID
LEFT JOIN tblM_Company co ON co.CompanyID = m.CompanyID
LEFT JOIN tblM_Company_Merchant_Payment_Availability pa ON pa.PaymentID = p.PaymentID
LEFT JOIN tblM_User u ON u.UserID = p.CreatedBy;

CREATE VIEW "vw_Transaction" AS
SELECT
    t.AddressID,
    t.CompanyID,
    t.DateCreated,
    t.isActive,
    t.MerchantID,
    t.PartnerReferenceID,
    t.PaymentType,
    t.Status,
    t.TransactionID,
    t.ID,
    t.Address,
    t.Amount,
    t.BalanceID,
    t.Coin,
    t.CoinID,
    t.CoinImageURL,
    t.Commision,
    t.CommisionInPercentage,
    t.CreatedBy,
    t.Currency,
    t.DateExpired,
    t.DateModified,
    t.isConsolidate,
    t.isPaid,
    t.isToken,
    t.NetworkFee,
    t.NetworkType,
    t.Param1,
    t.Param2,
    t.Param3,
    t.ReceiptURL,
    t.Remaining,
    t.StatusMessage,
    t.Symbol,
    t.Token,
    t.TokenID,
    t.TokenImageURL,
    t.Total,
    t.VendorAssetID,
    t.VendorName
FROM tblT_Transaction t
WHERE t.TransactionID IS NOT NULL;

CREATE VIEW "vw_Transfer" AS
SELECT
    t.ID,
    t.TransferID,
    t.CompanyID,
    co.Name AS CompanyName,
    t.MerchantID,
    m.MerchantName,
    t.BalanceID,
    t.CoinID,
    t.Coin,
    t.isToken,
    t.TokenID,
    t.Token,
    t.Symbol,
    t.NetworkType,
    t.Address,
    t.Amount,
    t.Currency,
    t.GasFee,
    t.Commision,
    t.CommisionInPercentage,
    t.Total,
    t.isActive,
    t.isNeedApproval,
    t.isTransferred,
    t.StatusMessage,
    t.Status,
    t.DateCreated,
    t.CreatedBy,
    cu.FirstName AS CreatedByFirstName,
    cu.LastName AS CreatedByLastName,
    t.DateApproved,
    t.ApprovedBy,
    au.FirstName AS ApprovedByFirstName,
    au.LastName AS ApprovedByLastName,
    t.DateModified,
    t.PartnerReferenceID,
    t.ReceiptURL,
    t.TokenImageURL,
    t.CoinImageURL,
    t.Description,
    t.Param1,
    t.Param2,
    t.Param3,
    t.Param4,
    t.Param5,
    t.NetworkFee,
    t.isFeeIncluded,
    t.VendorReferenceID,
    t.VendorName,
    t.VendorAssetID
FROM tblT_Transfer t
LEFT JOIN tblM_Company co ON co.CompanyID = t.CompanyID
LEFT JOIN tblM_Company_Merchant m ON m.MerchantID = t.MerchantID
LEFT JOIN tblM_User cu ON cu.UserID = t.CreatedBy
LEFT JOIN tblM_User au ON au.UserID = t.ApprovedBy;

CREATE VIEW "vw_User" AS
SELECT
    r.Role,
    u.UserID,
    u.CompanyID,
    u.Email,
    u.FirstName,
    u.LastName,
    u.RoleID,
    u.isActive,
    u.isBanned,
    u.isVerified,
    u.ID,
    u.BannedBy,
    u.DateBanned
FROM tblM_User u
LEFT JOIN tblM_User_Role r ON r.RoleID = u.RoleID
WHERE u.UserID IS NOT NULL;

CREATE VIEW "vw_Wallet" AS
SELECT
    w.ID,
    w.WalletID,
    w.LiminalWalletID,
    w.Name,
    w.BalanceString,
    w.Balance,
    w.SpendableBalanceString,
    w.SpendableBalance,
    c.CoinID,
    w.Coin,
    c.ChainName,
    w.Chain,
    c.ParentName,
    w.ParentChain,
    COALESCE(w.Symbol, c.Symbol) AS Symbol,
    w.Keys,
    w.Address,
    w.isCanCreateAddress,
    w.Type,
    w.isActive,
    w.DateCreated,
    c.ImageURL,
    w.FireblocksWalletID,
    c.FireblocksID AS FireblocksCoinID,
    w.Payload
FROM tblM_Wallet w
LEFT JOIN tblM_Coin c ON lower(c.Symbol) = lower(w.Coin);

CREATE VIEW "vw_Withdraw" AS
SELECT
    w.ID,
    w.WithdrawID,
    w.CompanyID,
    co.Name AS CompanyName,
    w.MerchantID,
    m.MerchantName,
    w.BalanceID,
    w.Symbol,
    w.CoinID,
    w.Coin,
    w.isToken,
    w.TokenID,
    w.Token,
    w.NetworkType,
    w.AddressID,
    w.Address,
    w.Amount,
    w.Currency,
    w.GasFee,
    w.Commision,
    w.CommisionInPercentage,
    w.Total,
    w.isActive,
    w.isTransferred,
    w.StatusMessage,
    w.Status,
    w.DateCreated,
    w.CreatedBy,
    cu.FirstName AS CreatedByFirstName,
    cu.LastName AS CreatedByLastName,
    w.DateApproved,
    w.ApprovedBy,
    au.FirstName AS ApprovedByFirstName,
    au.LastName AS ApprovedByLastName,
    w.DateModified,
    w.PartnerReferenceID,
    w.ReceiptURL,
    w.TokenImageURL,
    w.CoinImageURL,
    w.Description,
    w.Param1,
    w.Param2,
    w.Param3,
    w.Param4,
    w.Param5,
    w.NetworkFee,
    w.VendorName,
    w.VendorReferenceID,
    w.VendorAssetID
FROM tblT_Withdraw w
LEFT JOIN tblM_Company co ON co.CompanyID = w.CompanyID
LEFT JOIN tblM_Company_Merchant m ON m.MerchantID = w.MerchantID
LEFT JOIN tblM_User cu ON cu.UserID = w.CreatedBy
LEFT JOIN tblM_User au ON au.UserID = w.ApprovedBy;

CREATE VIEW "vwh_Company_Merchant_Commission" AS
SELECT
    h.ID,
    h.CommissionID,
    h.PayloadBefore,
    h.PayloadAfter,
    h.DateUpdated,
    h.UpdatedBy
FROM tblH_Company_Merchant_Commission h;
