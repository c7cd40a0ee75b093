/*
 * Opens a DBLib for a provider from the configured connection strings and refills table item with
 * known rows before a test reads it. Tests run one at a time because each of them empties and
 * refills that same table.
 */
using System.Configuration;
using System.Data;
using System.Linq;
using cz.belletix.db;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DBLib.Tests
{
    static class Connections
    {
        public static string Oracle => ConfigurationManager.ConnectionStrings["ESSRCB"].ConnectionString;
        public static string MsSql => ConfigurationManager.ConnectionStrings["ISOR_COV"].ConnectionString;

        /// <summary>
        /// Any provider name other than MSSQL gets the Oracle connection string.
        /// </summary>
        public static cz.belletix.db.DBLib Open(string provider) =>
            cz.belletix.db.DBLib.CreateDBLib(provider, "", provider == "MSSQL" ? MsSql : Oracle);

        /// <summary>Empties the table item and fills it with rows of id, parent_id, name and norm_name.</summary>
        public static cz.belletix.db.DBLib WithItems(string provider, params object[][] rows)
        {
            var db = Open(provider);
            db.ExecuteNonQuery("delete from item");
            foreach (object[] row in rows) {
                var pc = new ParameterCollection(db);
                pc.Add("id", row[0]);
                pc.Add("parent_id", row[1]);
                pc.Add("name", row[2]);
                // A row of three values gets a null norm_name.
                pc.Add("norm_name", row.Length > 3 ? row[3] : null);
                db.ExecuteNonQuery("insert into item (id, parent_id, name, norm_name) values (@id, @parent_id, @name, @norm_name)", pc);
            }
            return db;
        }

        /// <summary>Five items: Ann and Eva are roots, Bob and Čeněk children of Ann, Dan a child of Bob.</summary>
        public static cz.belletix.db.DBLib WithFamily(string provider) => WithItems(provider,
            new object[] { 1L, null, "Ann", "ANN" }, new object[] { 2L, 1L, "Bob", "BOB" }, new object[] { 3L, 1L, "Čeněk", "CENEK" },
            new object[] { 4L, 2L, "Dan", "DAN" }, new object[] { 5L, null, "Eva", "EVA" });

        /// <summary>
        /// DBNull cells become null, so results compare with plain arrays.
        /// </summary>
        public static object[] Column(this DataTable dt, string column) =>
            dt.Rows.Cast<DataRow>().Select(r => r[column] is System.DBNull ? null : r[column]).ToArray();

        /// <summary>
        /// Convert.ToInt64 lets ids of whatever numeric type the provider returns compare as long.
        /// </summary>
        public static long[] Ids(this DataTable dt) => dt.Column("id").Select(System.Convert.ToInt64).ToArray();
    }
}
