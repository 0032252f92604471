using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;

namespace PribeTec.INT.Host
{
    /// <summary>
    /// Stands in for IIS: makes the database when it is missing, then opens one WCF endpoint
    /// (BasicHttpBinding) for every service class of the library and serves until stopped.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            CreateDatabase();
            List<ServiceHost> hosts = Start();
            foreach (ServiceHost h in hosts)
            {
                Console.WriteLine(h.BaseAddresses[0]);
            }
            Console.WriteLine("Serving; stop with Ctrl+C.");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Makes the database file of the DBEntities connection from Database/*.sql when the file
        /// is missing.
        /// </summary>
        public static void CreateDatabase()
        {
            string conn = ConfigurationManager.ConnectionStrings["DBEntities"].ConnectionString;
            string store = conn.Substring(conn.IndexOf("provider connection string=\"") + 28).TrimEnd('"');
            SQLiteConnectionStringBuilder b = new SQLiteConnectionStringBuilder(store);
            string file = b.DataSource.Replace("|DataDirectory|", AppDomain.CurrentDomain.BaseDirectory);
            if (File.Exists(file))
            {
                return;
            }
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database");
            using (SQLiteConnection c = new SQLiteConnection(store))
            {
                c.Open();
                foreach (string part in new[] { "schema.sql", "views.sql", "data.sql" })
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(File.ReadAllText(Path.Combine(dir, part)), c))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Opens a host per service class at http://127.0.0.1:PORT/Area/v1/ClassName, the path
        /// taken from the namespace of the class's contract below PribeTec.INT.Script.Service; as IIS
        /// does, each call gets a new service object.
        /// </summary>
        public static List<ServiceHost> Start()
        {
            string port = ConfigurationManager.AppSettings["HOST_PORT"];
            List<ServiceHost> hosts = new List<ServiceHost>();
            IEnumerable<Type> services = typeof(DBEntities).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && t.IsPublic && contractOf(t) != null)
                .OrderBy(t => t.FullName);
            foreach (Type t in services)
            {
                string path = (contractOf(t).Namespace + "." + t.Name).Replace("PribeTec.INT.Script.Service.", "").Replace("PribeTec.INT.Script.", "").Replace('.', '/');
                ServiceHost host = new ServiceHost(t, new Uri("http://127.0.0.1:" + port + "/" + path));
                host.AddServiceEndpoint(contractOf(t), new BasicHttpBinding(), "");
                host.Description.Behaviors.Add(new ServiceMetadataBehavior { HttpGetEnabled = true });
                host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.PerCall;
                host.Open();
                hosts.Add(host);
            }
            return hosts;
        }

        private static Type contractOf(Type t)
        {
            return t.GetInterfaces().FirstOrDefault(i => i.GetCustomAttributes(typeof(ServiceContractAttribute), false).Any());
        }
    }
}
