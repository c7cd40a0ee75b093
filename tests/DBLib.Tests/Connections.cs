using System.Configuration;
using cz.belletix.db;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DBLib.Tests
{
    static class Connections
    {
        public static string Oracle => ConfigurationManager.ConnectionStrings["ESSRCB"].ConnectionString;
        public static string MsSql => ConfigurationManager.ConnectionStrings["ISOR_COV"].ConnectionString;

        public static cz.belletix.db.DBLib Open(string provider) =>
            cz.belletix.db.DBLib.CreateDBLib(provider, "", provider == "MSSQL" ? MsSql : Oracle);

        /// <summary>Empties the table item and fills it with the given rows (id, parent_id, name).</summary>
        public static cz.belletix.db.DBLib WithItems(string provider, params object[][] rows)
        {
            var db = Open(provider);
            db.ExecuteNonQuery("delete from item");
            foreach (object[] row in rows) {
                var pc = new ParameterCollection(db);
                pc.Add("id", row[0]);
                pc.Add("parent_id", row[1]);
                pc.Add("name", row[2]);
                db.ExecuteNonQuery("insert into item (id, parent_id, name) values (@id, @parent_id, @name)", pc);
            }
            return db;
        }
    }
}
