using System;
using System.Configuration;
using System.Data;
using cz.belletix.db;

namespace Example
{
    /// <summary>
    /// Saves the names given on the command line as rows of table person, each with a new id, through
    /// the Oracle and the SQL Server provider, and reads them back a page at a time.
    /// </summary>
    class Program
    {
        const int PageSize = 2;

        static void Main(string[] names)
        {
            foreach (string database in new[] { "Oracle", "SqlServer" }) {
                ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[database];
                DBLib db = DBLib.CreateDBLib(settings.ProviderName, "", settings.ConnectionString);
                long first = 0, last = 0;
                foreach (string name in names) {
                    var pc = new ParameterCollection(db);
                    pc.Add("name", name);
                    last = db.InsertOrUpdateRecord("person", "person", "id", 0, pc);
                    first = first == 0 ? last : first;
                }
                Console.WriteLine("{0} ({1}): saved {2} names", database, settings.ProviderName, names.Length);
                var range = new ParameterCollection(db);
                range.Add("first", first);
                range.Add("last", last);
                for (int from = 1; ; from += PageSize) {
                    DataTable page = db.GetDataTable("select id, name from person where id between @first and @last", range.Clone(), "id", from, PageSize);
                    if (page.Rows.Count == 0)
                        break;
                    Console.WriteLine("  page {0}:", from / PageSize + 1);
                    foreach (DataRow row in page.Rows)
                        Console.WriteLine("    {0,4}  {1}", row["id"], row["name"]);
                }
            }
        }
    }
}
