/*
 * Each setting is a static string read once from appSettings, when the class is first used, so
 * later edits to the config file are not seen until the process restarts. A key missing from the
 * file leaves its field null.
 */
using System.Configuration;

namespace PribeTec.INT.Model
{
    /// <summary>
    /// Settings of the program, read from the appSettings of its config file.
    /// </summary>
    public static class KeyModel
    {
        public static readonly string DB_CONNECTION_STRING = ConfigurationManager.AppSettings["DB_CONNECTION_STRING"];
        public static readonly string QRYPTO_ENVIRONMENT = ConfigurationManager.AppSettings["QRYPTO_ENVIRONMENT"];
        public static readonly string INVOICE_URL = ConfigurationManager.AppSettings["INVOICE_URL"];
        public static readonly string LINK_URL = ConfigurationManager.AppSettings["LINK_URL"];
        public static readonly string DORLEVEL_STATIC_VAULT_NAME = ConfigurationManager.AppSettings["DORLEVEL_STATIC_VAULT_NAME"];
        public static readonly string DORLEVEL_CUSTOMER_STATIC_VAULT_NAME = ConfigurationManager.AppSettings["DORLEVEL_CUSTOMER_STATIC_VAULT_NAME"];
        public static readonly string SECURE_APP_KEY = ConfigurationManager.AppSettings["SECURE_APP_KEY"];
        public static readonly string SECURE_DB_KEY = ConfigurationManager.AppSettings["SECURE_DB_KEY"];
        public static readonly string SMTP_HOST = ConfigurationManager.AppSettings["SMTP_HOST"];
        /// <summary>
        /// The port is kept as text and has to be parsed to a number before it can be used as one.
        /// </summary>
        public static readonly string SMTP_PORT = ConfigurationManager.AppSettings["SMTP_PORT"];
        public static readonly string SMTP_FROM = ConfigurationManager.AppSettings["SMTP_FROM"];
        public static readonly string SMTP_USER = ConfigurationManager.AppSettings["SMTP_USER"];
        public static readonly string SMTP_PASSWORD = ConfigurationManager.AppSettings["SMTP_PASSWORD"];
        /// <summary>
        /// LiminalService trims any trailing slashes before it appends paths such as
        /// /wallet/create, so either form works. If this key is missing, the call fails inside its
        /// try block and returns null.
        /// </summary>
        public static readonly string LIMINAL_URL = ConfigurationManager.AppSettings["LIMINAL_URL"];
        public static readonly string LIMINAL_API_KEY = ConfigurationManager.AppSettings["LIMINAL_API_KEY"];
        public static readonly string FIREBLOCKS_URL = ConfigurationManager.AppSettings["FIREBLOCKS_URL"];
        public static readonly string FIREBLOCKS_API_KEY = ConfigurationManager.AppSettings["FIREBLOCKS_API_KEY"];
        /// <summary>
        /// This is a file path. FireblocksService returns null from every call without sending
        /// anything when it is empty or names no existing file.
        /// </summary>
        public static readonly string FIREBLOCKS_SECRET_KEY_FILE = ConfigurationManager.AppSettings["FIREBLOCKS_SECRET_KEY_FILE"];
    }
}
