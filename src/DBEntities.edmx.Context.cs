/*
 * Entity Framework context that exposes each mapped entity as a DbSet and reads its model from the
 * configured entity data model rather than building one from the classes. Callers create an
 * instance, query or add through the sets, then call SaveChanges inherited from DbContext.
 * DbContext fills the set properties when the instance is built, so nothing here assigns them. The
 * entity classes in the other files are the row types these sets return.
 */
namespace PribeTec.INT
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public partial class DBEntities : DbContext
    {
        /// <summary>
        /// The name= form makes DbContext look up a connection string called DBEntities in the
        /// application configuration, and construction fails if no such entry exists.
        /// </summary>
        public DBEntities(string conn)
            : base("name=DBEntities")
        {
        }
    
        /// <summary>
        /// Entity Framework calls this only when it tries to build the model from code, which
        /// happens if the named connection string is a plain provider string rather than one
        /// carrying model metadata. Throwing turns that mismatch into an immediate error instead of
        /// a model silently inferred from the classes.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }
    
        /// <summary>
        /// The sets are virtual so a derived context or test double can override them. DbContext
        /// assigns each one through its public setter during construction.
        /// </summary>
        public virtual DbSet<vw_Address_Dynamic> vw_Address_Dynamic { get; set; }
        public virtual DbSet<vw_Address_Static> vw_Address_Static { get; set; }
        public virtual DbSet<vw_Admin> vw_Admin { get; set; }
        public virtual DbSet<vw_Company> vw_Company { get; set; }
        public virtual DbSet<vw_Company_API> vw_Company_API { get; set; }
        public virtual DbSet<vw_Company_Merchant_Address> vw_Company_Merchant_Address { get; set; }
        public virtual DbSet<vw_Company_Merchant_Balance> vw_Company_Merchant_Balance { get; set; }
        public virtual DbSet<vw_Company_Merchant_Commission> vw_Company_Merchant_Commission { get; set; }
        public virtual DbSet<vw_Customer> vw_Customer { get; set; }
        public virtual DbSet<vw_Customer_Address> vw_Customer_Address { get; set; }
        public virtual DbSet<vw_Invoice> vw_Invoice { get; set; }
        public virtual DbSet<vw_PaymentLink> vw_PaymentLink { get; set; }
        public virtual DbSet<vw_Product> vw_Product { get; set; }
        public virtual DbSet<vw_Transaction> vw_Transaction { get; set; }
        public virtual DbSet<vw_Transfer> vw_Transfer { get; set; }
        public virtual DbSet<vw_User> vw_User { get; set; }
        public virtual DbSet<vw_Wallet> vw_Wallet { get; set; }
        public virtual DbSet<vw_Withdraw> vw_Withdraw { get; set; }
        /// <summary>
        /// vwh_Company_Merchant_Commission, vw_Company_Merchant_Commission and
        /// tblH_Company_Merchant_Commission are three separate entity types, and a query on any one
        /// of them returns only its own type.
        /// </summary>
        public virtual DbSet<vwh_Company_Merchant_Commission> vwh_Company_Merchant_Commission { get; set; }
        /// <summary>
        /// This is the one set whose name lacks the vw, vwh and tbl prefixes shared by the rest. It
        /// is queried the same way.
        /// </summary>
        public virtual DbSet<database_firewall_rules> database_firewall_rules { get; set; }
        /// <summary>
        /// The tblH_ row types shown in the other files each have a long ID and nullable
        /// timestamps.
        /// </summary>
        public virtual DbSet<tblH_Admin_Login> tblH_Admin_Login { get; set; }
        public virtual DbSet<tblH_Admin_OTP> tblH_Admin_OTP { get; set; }
        public virtual DbSet<tblH_API_Log> tblH_API_Log { get; set; }
        public virtual DbSet<tblH_Company_Merchant_Commission> tblH_Company_Merchant_Commission { get; set; }
        public virtual DbSet<tblH_Partner_Webhook> tblH_Partner_Webhook { get; set; }
        public virtual DbSet<tblH_Partner_Webhook_ID> tblH_Partner_Webhook_ID { get; set; }
        public virtual DbSet<tblH_User_Login> tblH_User_Login { get; set; }
        public virtual DbSet<tblH_User_Merchant_Balance> tblH_User_Merchant_Balance { get; set; }
        public virtual DbSet<tblH_User_OTP> tblH_User_OTP { get; set; }
        public virtual DbSet<tblH_User_Register> tblH_User_Register { get; set; }
        public virtual DbSet<tblH_Wallet_Asset_Fireblocks> tblH_Wallet_Asset_Fireblocks { get; set; }
        public virtual DbSet<tblM_Address_Dynamic> tblM_Address_Dynamic { get; set; }
        public virtual DbSet<tblM_Address_Static> tblM_Address_Static { get; set; }
        /// <summary>
        /// Unlike the other tblM_ classes shown, tblM_Admin_Role has no ID member.
        /// </summary>
        public virtual DbSet<tblM_Admin> tblM_Admin { get; set; }
        public virtual DbSet<tblM_Admin_Role> tblM_Admin_Role { get; set; }
        public virtual DbSet<tblM_Assets_Fireblocks> tblM_Assets_Fireblocks { get; set; }
        public virtual DbSet<tblM_Coin> tblM_Coin { get; set; }
        public virtual DbSet<tblM_Coin_BSC_Token> tblM_Coin_BSC_Token { get; set; }
        public virtual DbSet<tblM_Coin_CARDANO_Token> tblM_Coin_CARDANO_Token { get; set; }
        public virtual DbSet<tblM_Coin_ETH_Token> tblM_Coin_ETH_Token { get; set; }
        public virtual DbSet<tblM_Coin_POLYGON_Token> tblM_Coin_POLYGON_Token { get; set; }
        public virtual DbSet<tblM_Coin_SOL_Token> tblM_Coin_SOL_Token { get; set; }
        public virtual DbSet<tblM_Coin_TRON_Token> tblM_Coin_TRON_Token { get; set; }
        public virtual DbSet<tblM_Company> tblM_Company { get; set; }
        public virtual DbSet<tblM_Company_API> tblM_Company_API { get; set; }
        public virtual DbSet<tblM_Company_Merchant> tblM_Company_Merchant { get; set; }
        public virtual DbSet<tblM_Company_Merchant_Address> tblM_Company_Merchant_Address { get; set; }
        public virtual DbSet<tblM_Company_Merchant_Balance> tblM_Company_Merchant_Balance { get; set; }
        public virtual DbSet<tblM_Company_Merchant_Commission> tblM_Company_Merchant_Commission { get; set; }
        public virtual DbSet<tblM_Company_Merchant_Customer> tblM_Company_Merchant_Customer { get; set; }
        public virtual DbSet<tblM_Company_Merchant_Customer_Address> tblM_Company_Merchant_Customer_Address { get; set; }
        public virtual DbSet<tblM_Company_Merchant_Payment_Availability> tblM_Company_Merchant_Payment_Availability { get; set; }
        public virtual DbSet<tblM_Company_Merchant_Product> tblM_Company_Merchant_Product { get; set; }
        public virtual DbSet<tblM_Company_Merchant_Product_Price> tblM_Company_Merchant_Product_Price { get; set; }
        public virtual DbSet<tblM_Company_Merchant_Transfer_Threshold> tblM_Company_Merchant_Transfer_Threshold { get; set; }
        public virtual DbSet<tblM_Network> tblM_Network { get; set; }
        public virtual DbSet<tblM_Setting_Address_Path> tblM_Setting_Address_Path { get; set; }
        public virtual DbSet<tblM_Setting_Counter> tblM_Setting_Counter { get; set; }
        public virtual DbSet<tblM_Setting_Time> tblM_Setting_Time { get; set; }
        public virtual DbSet<tblM_User> tblM_User { get; set; }
        public virtual DbSet<tblM_User_2FA> tblM_User_2FA { get; set; }
        public virtual DbSet<tblM_User_Role> tblM_User_Role { get; set; }
        public virtual DbSet<tblM_Wallet> tblM_Wallet { get; set; }
        /// <summary>
        /// Changes to entities from any of these sets are written only when SaveChanges is called
        /// on this context, and they are saved as one unit across all the sets touched.
        /// </summary>
        public virtual DbSet<tblT_Admin_ForgotPassword> tblT_Admin_ForgotPassword { get; set; }
        public virtual DbSet<tblT_Consolidate> tblT_Consolidate { get; set; }
        public virtual DbSet<tblT_Invoice> tblT_Invoice { get; set; }
        public virtual DbSet<tblT_Invoice_Payment> tblT_Invoice_Payment { get; set; }
        public virtual DbSet<tblT_Invoice_Product> tblT_Invoice_Product { get; set; }
        public virtual DbSet<tblT_PaymentLink> tblT_PaymentLink { get; set; }
        public virtual DbSet<tblT_PaymentLink_Transaction> tblT_PaymentLink_Transaction { get; set; }
        public virtual DbSet<tblT_Transaction> tblT_Transaction { get; set; }
        public virtual DbSet<tblT_Transaction_Payment> tblT_Transaction_Payment { get; set; }
        public virtual DbSet<tblT_Transaction_Webhook> tblT_Transaction_Webhook { get; set; }
        public virtual DbSet<tblT_Transfer> tblT_Transfer { get; set; }
        public virtual DbSet<tblT_User_ForgotPassword> tblT_User_ForgotPassword { get; set; }
        public virtual DbSet<tblT_Wallet_Witdrawal_Consolidate> tblT_Wallet_Witdrawal_Consolidate { get; set; }
        public virtual DbSet<tblT_Webhook> tblT_Webhook { get; set; }
        public virtual DbSet<tblT_Webhook_Input> tblT_Webhook_Input { get; set; }
        public virtual DbSet<tblT_Webhook_Output> tblT_Webhook_Output { get; set; }
        public virtual DbSet<tblT_Webhook_Wallet> tblT_Webhook_Wallet { get; set; }
        public virtual DbSet<tblT_Withdraw> tblT_Withdraw { get; set; }
    }
}
