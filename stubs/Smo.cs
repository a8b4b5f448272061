// Stand-in for SMO and the SQL Servers behind it: in-memory instances known by name (SqlInstance).
// A Server that no instance has fails on first use, as an unreachable one does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Smo.Agent;

namespace Microsoft.SqlServer.Management.Common
{
    public class SqlConnectionInfo
    {
        public string ServerName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool UseIntegratedSecurity { get; set; }
    }

    public class ConnectionFailureException : Exception
    {
        public ConnectionFailureException(string message) : base(message) { }
    }

    public class ServerConnection
    {
        SqlInstance _instance;

        public ServerConnection(string serverInstance) : this(serverInstance, null, null)
        {
            LoginSecure = true;
        }

        public ServerConnection(string serverInstance, string userName, string password)
        {
            ServerInstance = serverInstance;
            Login = userName;
            Password = password;
        }

        public string ServerInstance { get; private set; }
        public bool LoginSecure { get; private set; }
        public string Login { get; private set; }
        public string Password { get; private set; }

        // connects on first use; the instance keeps the connection
        internal SqlInstance Instance
        {
            get
            {
                if (_instance != null) return _instance;
                if (!SqlInstance.All.TryGetValue(ServerInstance, out _instance))
                    throw new ConnectionFailureException("Failed to connect to server " + ServerInstance + ".");
                _instance.Connections.Add(this);
                return _instance;
            }
        }

        // answers only the query for the SQL logins' password hashes
        public DataSet ExecuteWithResults(string sqlCommand)
        {
            // Only this exact query text is answered, from the in-memory logins; any other text
            // throws NotSupportedException, unlike SMO's ExecuteWithResults, which runs any query
            // on the server.
            if (sqlCommand != "SELECT name, password_hash FROM sys.sql_logins") throw new NotSupportedException(sqlCommand);
            DataSet result = new DataSet();
            DataTable table = result.Tables.Add();
            table.Columns.Add("name");
            table.Columns.Add("password_hash", typeof(byte[]));
            foreach (Login login in Instance.Logins.Items.Where(l => l.LoginType == LoginType.SqlLogin))
            {
                table.Rows.Add(login.Name, login.PasswordHash);
            }
            return result;
        }

        /// <summary>
        /// Every batch is recorded and printed, but only an sp_add_job statement matching
        /// Job.AddJobStatement changes anything here, and the result is always -1; SMO sends the
        /// batch to the server and returns its count of affected rows.
        /// </summary>
        public int ExecuteNonQuery(string sqlCommand)
        {
            SqlInstance instance = Instance;
            instance.Batches.Add(sqlCommand);
            Console.WriteLine("[{0}] {1}", instance.Name, sqlCommand);
            Match add = Job.AddJobStatement.Match(sqlCommand);
            if (add.Success)
            {
                instance.Jobs.Add(new Job { Name = add.Groups[1].Value.Replace("''", "'"), Category = add.Groups[3].Value.Replace("''", "'"),
                    IsEnabled = add.Groups[2].Value == "1", DateLastModified = DateTime.Now }, instance);
            }
            return -1;
        }
    }
}

namespace Microsoft.SqlServer.Management.Smo
{
    public enum AvailabilityReplicaAvailabilityMode { AsynchronousCommit, SynchronousCommit }
    public enum AvailabilityReplicaFailoverMode { Automatic, Manual }
    public enum AvailabilityReplicaRollupSynchronizationState { NotSynchronizing, Synchronizing, Synchronized }
    public enum LoginType { WindowsUser, WindowsGroup, SqlLogin }
    public enum LoginCreateOptions { None, IsHashed }

    // An in-memory SQL Server instance, known by name.
    public class SqlInstance
    {
        public static readonly Dictionary<string, SqlInstance> All = new Dictionary<string, SqlInstance>(StringComparer.OrdinalIgnoreCase);

        public readonly LoginCollection Logins = new LoginCollection();
        public readonly JobCollection Jobs = new JobCollection();
        public readonly AvailabilityGroupCollection AvailabilityGroups = new AvailabilityGroupCollection();
        // every batch that ExecuteNonQuery was sent, and every connection made
        public readonly List<string> Batches = new List<string>();
        public readonly List<ServerConnection> Connections = new List<ServerConnection>();
        public string Name;

        // Replaces all instances with those of a data file (as example/servers.txt); gives the servers' connections.
        public static List<SqlConnectionInfo> Load(string path)
        {
            All.Clear();
            List<string[]> records = File.ReadAllLines(path).Where(l => l.Trim() != "" && !l.StartsWith("#"))
                .Select(l => l.Split('|').Select(f => f.Trim()).Concat(new string[4]).ToArray()).ToList();
            List<SqlConnectionInfo> servers = new List<SqlConnectionInfo>();
            foreach (string[] r in records.Where(r => r[0] == "server"))
            {
                All[r[1]] = new SqlInstance { Name = r[1] };
                servers.Add(new SqlConnectionInfo { ServerName = r[1], UserName = r[2], Password = r[3], UseIntegratedSecurity = r[2] == null });
            }
            foreach (string[] r in records)
            {
                SqlInstance instance;
                All.TryGetValue(r[1], out instance);
                if (r[0] == "login")
                {
                    instance.Logins.Add(new Login(null, r[2]) { LoginType = Parse<LoginType>(r[3]), Sid = Hex(r[4]), PasswordHash = Hex(r[5]),
                        IsDisabled = Boolean.Parse(r[6]), DateLastModified = DateTime.Parse(r[7], CultureInfo.InvariantCulture) }, instance);
                }
                if (r[0] == "job")
                {
                    instance.Jobs.Add(new Job { Name = r[2], Category = r[3], IsEnabled = Boolean.Parse(r[4]),
                        DateLastModified = DateTime.Parse(r[5], CultureInfo.InvariantCulture) }, instance);
                }
                // a group stands with all its replicas on each of them that is a server here
                if (r[0] != "replica" || instance == null) continue;
                AvailabilityGroup group = new AvailabilityGroup { Name = r[2] };
                instance.AvailabilityGroups.Add(group, instance);
                foreach (string[] x in records.Where(x => x[0] == "replica" && x[2] == r[2]))
                {
                    group.AvailabilityReplicas.Add(new AvailabilityReplica { Name = x[1], AvailabilityMode = Parse<AvailabilityReplicaAvailabilityMode>(x[3]),
                        FailoverMode = Parse<AvailabilityReplicaFailoverMode>(x[4]), RollupSynchronizationState = Parse<AvailabilityReplicaRollupSynchronizationState>(x[5]) }, instance);
                }
            }
            return servers;
        }

        static T Parse<T>(string text)
        {
            return (T)Enum.Parse(typeof(T), text);
        }

        // "0x" and two hex digits a byte; empty for none
        internal static byte[] Hex(string text)
        {
            return String.IsNullOrEmpty(text) ? null : SoapHexBinary.Parse(text.Substring(2)).Value;
        }
    }

    public abstract class NamedSmoObject
    {
        public string Name { get; set; }
        internal SqlInstance Instance;
    }

    // names compare as in SQL Server's default collation
    public class SmoCollection<T> : IEnumerable where T : NamedSmoObject
    {
        internal readonly List<T> Items = new List<T>();

        public T this[string name]
        {
            get { return Items.Find(i => String.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public IEnumerator GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        internal void Add(T item, SqlInstance instance)
        {
            if (this[item.Name] != null) throw new InvalidOperationException(item.Name + " already exists on " + instance.Name + ".");
            item.Instance = instance;
            Items.Add(item);
        }
    }

    public class LoginCollection : SmoCollection<Login> { }
    public class AvailabilityGroupCollection : SmoCollection<AvailabilityGroup> { }
    public class AvailabilityReplicaCollection : SmoCollection<AvailabilityReplica> { }

    public class Server
    {
        public Server(string name) : this(new ServerConnection(name)) { }

        public Server(ServerConnection serverConnection)
        {
            ConnectionContext = serverConnection;
        }

        public ServerConnection ConnectionContext { get; private set; }
        public string Name { get { return ConnectionContext.Instance.Name; } }
        public LoginCollection Logins { get { return ConnectionContext.Instance.Logins; } }
        public AvailabilityGroupCollection AvailabilityGroups { get { return ConnectionContext.Instance.AvailabilityGroups; } }
        public JobServer JobServer { get { return new JobServer { Jobs = ConnectionContext.Instance.Jobs }; } }
    }

    public class AvailabilityGroup : NamedSmoObject
    {
        public readonly AvailabilityReplicaCollection AvailabilityReplicas = new AvailabilityReplicaCollection();
    }

    public class AvailabilityReplica : NamedSmoObject
    {
        public AvailabilityReplicaAvailabilityMode AvailabilityMode { get; set; }
        public AvailabilityReplicaFailoverMode FailoverMode { get; set; }
        public AvailabilityReplicaRollupSynchronizationState RollupSynchronizationState { get; set; }
    }

    public class Login : NamedSmoObject
    {
        readonly Server _parent;

        public Login(Server parent, string name)
        {
            _parent = parent;
            Name = name;
        }

        public LoginType LoginType { get; set; }
        public byte[] Sid { get; set; }
        public bool IsDisabled { get; set; }
        public DateTime DateLastModified { get; set; }
        public byte[] PasswordHash { get; set; }

        public void Create()
        {
            DateLastModified = DateTime.Now;
            _parent.Logins.Add(this, _parent.ConnectionContext.Instance);
        }

        // takes the password as the hash that IsHashed says it is
        public void Create(string password, LoginCreateOptions options)
        {
            // The options argument is ignored and the text is always read as a 0x hex hash,
            // whereas SMO hashes a plain password when options is None.
            PasswordHash = SqlInstance.Hex(password);
            Create();
        }

        public void Drop()
        {
            Instance.Logins.Items.Remove(this);
        }
    }
}

namespace Microsoft.SqlServer.Management.Smo.Agent
{
    public class JobCollection : SmoCollection<Job> { }

    public class JobServer
    {
        public JobCollection Jobs { get; internal set; }
    }

    public class Job : NamedSmoObject
    {
        internal static readonly Regex AddJobStatement = new Regex(
            @"^EXEC msdb\.dbo\.sp_add_job @job_name=N'((?:[^']|'')*)', @enabled=([01]), @category_name=N'((?:[^']|'')*)'$");

        public bool IsEnabled { get; internal set; }
        public string Category { get; internal set; }
        public DateTime DateLastModified { get; internal set; }

        public StringCollection Script()
        {
            // Only the sp_add_job statement is scripted, with name, enabled flag and category.
            // SMO's Job.Script also scripts the job's steps, schedules and target servers, so jobs
            // copied through this stub arrive without them.
            return new StringCollection
            {
                String.Format("EXEC msdb.dbo.sp_add_job @job_name=N'{0}', @enabled={1}, @category_name=N'{2}'",
                    Name.Replace("'", "''"), IsEnabled ? 1 : 0, Category.Replace("'", "''"))
            };
        }

        public void Drop()
        {
            Instance.Jobs.Items.Remove(this);
        }
    }
}
