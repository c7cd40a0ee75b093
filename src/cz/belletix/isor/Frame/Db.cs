/*
 * Gives out database connections for one web request. InitConnectionString must run first; it
 * copies connection strings from configuration into static fields shared by all requests. Each
 * GetConnection* method opens a connection or DBLib on first use. It then stores it in
 * HttpContext.Current.Items under its own key and returns that same object for the rest of the
 * request. Each Close* method looks up the entry under the matching key and disposes it.
 * GetConnectionWF, GetConnectionKZ and GetConnectionCOV read their configuration entries on every
 * first use instead of using the static fields.
 */
using Oracle.DataAccess.Client;
using System;
using System.Configuration;
using System.Data;
using System.Web;

namespace cz.belletix.isor.Frame
{
    public class Db
    {
        /// <summary>
        /// Each of these fields is "" until InitConnectionString assigns it. A getter called before
        /// that builds its connection from "".
        /// </summary>
        private static String connectionString = "";
        private static String connectionStringRtl = "";
        private static String connectionStringTS = "";
        private static String connectionStringDWH = "";
        /// <summary>
        /// These keys index HttpContext.Current.Items. A getter and its Close method share one key,
        /// so the cache lasts only for the current request.
        /// </summary>
        private const String ItemDbConn = "DbConnection";
        private const String ItemDbConnRtl = "DbConnectionRtl";
        private const String ItemDbConnTS = "DbConnectionTS";
        private const String ItemDbConnDWH = "DbConnectionDWH";
        private const String ItemDbConnWF = "DbConnectionWF";
        private const String ItemDbConnDB = "DbConnectionDBLib";
        private const String ItemDbConnKZ = "DbConnectionKZ";
        private const String ItemDbConnCOV = "DbConnectionCOV";

        /// <summary>
        /// Metoda inicializuje připojovací retezec pro databázi
        /// </summary>
        public static void InitConnectionString()
        {
            // A missing "ESSRCB" entry makes the indexer return null, and the next line then
            // throws.
            ConnectionStringSettings connectionStringSettings = ConfigurationManager.ConnectionStrings["ESSRCB"];
            connectionString = connectionStringSettings.ConnectionString;
            // The Rtl and TS connections go to the same database.
            connectionStringRtl = connectionStringTS = connectionString;

            // Matches "DWH_ISOR" without regard to case. If no entry matches, connectionStringDWH
            // keeps its earlier value.
            var collection = ConfigurationManager.ConnectionStrings;
            for (var i = 0; i < collection.Count; ++i)
            {
                if (collection[i].Name.Equals("DWH_ISOR", StringComparison.OrdinalIgnoreCase))
                {
                    connectionStringDWH = collection[i].ToString();
                    // Stops at the first "DWH_ISOR" entry.
                    return;
                }
            }
        }
        /// <summary>
        /// Metoda implementuje získání spojení s databází
        /// </summary>
        /// <returns>Spojení na databázi</returns>
        public static OracleConnection GetConnection()
        {
            // Outside a web request HttpContext.Current is null, and this line throws. The same
            // holds for every getter and Close method here.
            OracleConnection Connection = (OracleConnection)HttpContext.Current.Items[ItemDbConn];
            if (Connection == null)
            {
                Connection = new OracleConnection(connectionString);
                Connection.Open();

                // Sets the Czech sort order for the session once, when the connection opens, so
                // ORDER BY follows Czech rules; later calls reuse the cached connection. If this
                // fails, the connection is closed, since it is not cached.
                using (OracleCommand command = new OracleCommand("ALTER SESSION SET NLS_SORT = 'XCZECH_PUNCTUATION'", Connection))
                {
                    command.CommandType = CommandType.Text;
                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch
                    {
                        Connection.Close();
                        throw;
                    }
                }

                // The connection is stored only after the session statement succeeds. After a
                // failure there is no entry, so the next call opens a fresh connection.
                HttpContext.Current.Items[ItemDbConn] = Connection;
            }
            return Connection;
        }
        public static cz.belletix.db.DBLib GetConnectionDB()
        {
            // Uses a hard cast, so an Items entry of another type under this key throws instead of
            // being replaced.
            cz.belletix.db.DBLib db = (cz.belletix.db.DBLib)HttpContext.Current.Items[ItemDbConnDB];
            if (db == null)
            {
                // Provider "Oracle" and the same sort-order statement are passed to CreateDBLib.
                // The connection string is the main one from InitConnectionString.
                db = cz.belletix.db.DBLib.CreateDBLib("Oracle", "ALTER SESSION SET NLS_SORT = 'XCZECH_PUNCTUATION'", connectionString);
                HttpContext.Current.Items[ItemDbConnDB] = db;
            }
            return db;
        }
        /// <summary>
        /// Metoda vrací připojení do DB, které se předává parametry konstruktoru repositorů ve webovském prostředí
        /// </summary>
        public static OracleConnection GetConnectionRtl()
        {
            // Its key is separate from GetConnection's. Within one request, calling both gives two
            // open connections to the same database, and no ALTER SESSION runs on this one.
            OracleConnection Connection = (OracleConnection)HttpContext.Current.Items[ItemDbConnRtl];
            if (Connection == null)
            {
                // Uses connectionStringRtl, which InitConnectionString sets to the main connection string.
                Connection = new OracleConnection(connectionStringRtl);
                Connection.Open();
                HttpContext.Current.Items[ItemDbConnRtl] = Connection;
            }
            return Connection;
        }

        public static OracleConnection GetConnectionTS()
        {
            // Also built from the main connection string, without the sort-order statement. It is
            // a third connection with its own key.
            OracleConnection Connection = (OracleConnection)HttpContext.Current.Items[ItemDbConnTS];
            if (Connection == null)
            {
                // Uses connectionStringTS, which InitConnectionString sets to the main connection string.
                Connection = new OracleConnection(connectionStringTS);
                Connection.Open();
                HttpContext.Current.Items[ItemDbConnTS] = Connection;
            }
            return Connection;
        }
        public static OracleConnection GetConnectionDWH()
        {
            // Uses the "DWH_ISOR" string found by InitConnectionString. Without that entry it is
            // built from "".
            OracleConnection Connection = (OracleConnection)HttpContext.Current.Items[ItemDbConnDWH];
            if (Connection == null)
            {
                Connection = new OracleConnection(connectionStringDWH);
                Connection.Open();
                HttpContext.Current.Items[ItemDbConnDWH] = Connection;
            }
            return Connection;
        }

        public static cz.belletix.db.DBLib GetConnectionWF()
        {
            // Uses "as", so an entry of another type counts as missing and is replaced.
            cz.belletix.db.DBLib db = HttpContext.Current.Items[ItemDbConnWF] as cz.belletix.db.DBLib;

            if (db == null)
            {
                // Provider name and connection string both come from the "WF" entry, and the
                // session statement is empty. A missing entry throws here.
                ConnectionStringSettings connectionStringSettings = ConfigurationManager.ConnectionStrings["WF"];
                db = cz.belletix.db.DBLib.CreateDBLib(connectionStringSettings.ProviderName, "", connectionStringSettings.ConnectionString);
                HttpContext.Current.Items[ItemDbConnWF] = db;
            }
            return db;
        }

        public static cz.belletix.db.DBLib GetConnectionKZ()
        {
            cz.belletix.db.DBLib db = HttpContext.Current.Items[ItemDbConnKZ] as cz.belletix.db.DBLib;

            if (db == null)
            {
                // Built the same way as GetConnectionWF, but from the "ISOR_KZ" entry and cached
                // under its own key.
                ConnectionStringSettings connectionStringSettings = ConfigurationManager.ConnectionStrings["ISOR_KZ"];
                db = cz.belletix.db.DBLib.CreateDBLib(connectionStringSettings.ProviderName, "", connectionStringSettings.ConnectionString);
                HttpContext.Current.Items[ItemDbConnKZ] = db;
            }
            return db;
        }

        public static cz.belletix.db.DBLib GetConnectionCOV()
        {
            cz.belletix.db.DBLib db = HttpContext.Current.Items[ItemDbConnCOV] as cz.belletix.db.DBLib;

            if (db == null)
            {
                // Built the same way as GetConnectionWF, but from the "ISOR_COV" entry and cached
                // under its own key.
                ConnectionStringSettings connectionStringSettings = ConfigurationManager.ConnectionStrings["ISOR_COV"];
                db = cz.belletix.db.DBLib.CreateDBLib(connectionStringSettings.ProviderName, "", connectionStringSettings.ConnectionString);
                HttpContext.Current.Items[ItemDbConnCOV] = db;
            }
            return db;
        }
        /// <summary>
        /// Metoda implementuje uzavření spojení do databáze
        /// </summary>
        public static void CloseConnection()
        {
            // The disposed object stays in Items. A later GetConnection in the same request
            // returns it instead of opening a new one.
            OracleConnection Connection = (OracleConnection)HttpContext.Current.Items[ItemDbConn];
            if (Connection != null)
            {
                // Closes only an open connection, then disposes it in either case.
                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }
                Connection.Dispose();
            }
        }
        /// <summary>
        /// Metoda implementuje uzavření spojení do databáze
        /// </summary>
        public static void CloseConnectionDB()
        {
            // Uses a hard cast, like GetConnectionDB. A missing entry skips disposal, and the
            // disposed DBLib stays in Items.
            cz.belletix.db.DBLib db = (cz.belletix.db.DBLib)HttpContext.Current.Items[ItemDbConnDB];
            if (db != null)
            {
                db.Dispose();
            }
        }
        /// <summary>
        /// Metoda implementuje uzavření spojení do databáze
        /// </summary>
        public static void CloseConnectionRtl()
        {
            // Acts like CloseConnection, for the Rtl key. A disposed connection stays cached for
            // the rest of the request.
            OracleConnection Connection = (OracleConnection)HttpContext.Current.Items[ItemDbConnRtl];
            if (Connection != null)
            {
                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }
                Connection.Dispose();
            }
        }

        public static void CloseConnectionTS()
        {
            // Acts like CloseConnection, for the TS key.
            OracleConnection Connection = (OracleConnection)HttpContext.Current.Items[ItemDbConnTS];
            if (Connection != null)
            {
                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }
                Connection.Dispose();
            }
        }

        public static void CloseConnectionDWH()
        {
            // Acts like CloseConnection, for the DWH key.
            OracleConnection Connection = (OracleConnection)HttpContext.Current.Items[ItemDbConnDWH];
            if (Connection != null)
            {
                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }
                Connection.Dispose();
            }
        }

        public static void CloseConnectionWF()
        {
            // Uses "as", matching GetConnectionWF. An entry of another type is left alone.
            cz.belletix.db.DBLib db = HttpContext.Current.Items[ItemDbConnWF] as cz.belletix.db.DBLib;
            if (db != null)
            {
                db.Dispose();
            }
        }
    }
}
