/*
 * Checks ParameterCollection against an Oracle connection and, for IN lists, a SQL Server
 * connection as well. It covers which added values become DBNull and how the typed Add methods
 * convert. It also checks that cloning, printing, serializing and building from a row keep names,
 * types and values.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using cz.belletix.db;
using Xunit;

namespace DBLib.Tests
{
    public class ParameterTests
    {
        [Fact]
        public void TypedAddStoresMarkersAsNullAndConvertingAddParses()
        {
            var pc = new ParameterCollection(Connections.Open("ORACLE"));
            // Each type's MinValue, an empty string and null are expected to be stored as DBNull,
            // as is text that the typed Add methods cannot parse.
            DbParameter[] nulls = {
                pc.Add("i", int.MinValue), pc.Add("l", long.MinValue), pc.Add("m", decimal.MinValue), pc.Add("d", double.MinValue),
                pc.Add("t", DateTime.MinValue), pc.Add("s", (string)null), pc.Add("e", ""), pc.Add("b", (byte[])null), pc.Add("o", (object)null),
                pc.AddInt("ti", "x"), pc.AddLong("tl", null), pc.AddDouble("td", "x"), pc.AddDecimal("tm", "x"), pc.AddDateTime("tt", "x"), pc.AddString("ts", null) };
            Assert.All(nulls, p => Assert.Equal(DBNull.Value, p.Value));
            // Zero, unlike int.MinValue, stays a real value.
            Assert.Equal(0, pc.Add("zero", 0).Value);
            Assert.Equal(DbType.Int64, pc.Add("long", 5L).DbType);
            Assert.Equal(new object[] { 42, 42L, 1.5, 2.5M, new DateTime(2026, 1, 2), "7" }, new[] {
                pc.AddInt("ci", "42"), pc.AddLong("cl", 42), pc.AddDouble("cd", 1.5), pc.AddDecimal("cm", 2.5M),
                pc.AddDateTime("ct", new DateTime(2026, 1, 2)), pc.AddString("cs", 7) }.Select(p => p.Value));
            // Adding a bool is expected to throw.
            Assert.Throws<Exception>(() => pc.Add("flag", true));
        }

        [Fact]
        public void ClonesPrintsCopiesRowsAndSerializes()
        {
            var db = Connections.Open("ORACLE");
            var pc = new ParameterCollection(db);
            pc.Add("id", 5L);
            pc.Add("name", "Ann");
            pc.Add("born", new DateTime(2000, 1, 2, 3, 4, 5, DateTimeKind.Utc));
            var local = new DateTime(2000, 1, 2, 3, 4, 5, DateTimeKind.Local);
            pc.Add("local", local);
            pc.Add("amount", 1.25M);
            pc.Add("score", 0.5);
            pc.Add("count", 3);
            pc.Add("photo", new byte[] { 1, 2 });
            pc.Add("none", (object)null);
            pc.AddArray("ids", 1L, 2L);
            Assert.Equal(pc.ToString(), pc.Clone().ToString());
            // ToString prints one line per parameter as name|DbType|value, and strings are
            // expected as AnsiString.
            Assert.Equal("id|Int64|5\r\nname|AnsiString|Ann", string.Join("\r\n", pc.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None).Take(2)));

            var copy = new ParameterCollection(db);
            copy.FillFromSerialized(pc.GetSerialized());
            Assert.Equal(pc.GetSerialized(), copy.GetSerialized());
            // An array parameter is expected to come back from the serialized form as the text
            // 1,2.
            Assert.Equal("1,2", copy.Parameters.Cast<DbParameter>().Last().Value);
            var copied = (DateTime)copy.Parameters.Cast<DbParameter>().Single(p => p.ParameterName == "local").Value;
            // Serializing must keep a local DateTime's Kind as well as its value.
            Assert.Equal((local, DateTimeKind.Local), (copied, copied.Kind));

            var table = new DataTable();
            table.Columns.Add("ID", typeof(long));
            table.Columns.Add("name", typeof(string));
            table.Columns.Add("photo", typeof(byte[]));
            table.Rows.Add(1L, "Bob", DBNull.Value);
            var fromRow = ParameterCollection.CreateFromDataTable(db, table.Rows[0], "id");
            // The key column is left out even though its case differs (ID against id), and the
            // null photo prints as an empty Binary value.
            Assert.Equal("name|AnsiString|Bob\r\nphoto|Binary|", fromRow.ToString());
        }

        [Theory, InlineData("ORACLE"), InlineData("MSSQL")]
        public void AddArrayExpandsAnInList(string provider)
        {
            var db = Connections.WithFamily(provider);
            var pc = new ParameterCollection(db);
            pc.AddArray("ids", 1L, 3L, 5L);
            pc.AddArray("names", "Ann", "Eva");
            // Both arrays expand inside one statement, so only ids 1 and 5, whose names are Ann
            // and Eva, match.
            Assert.Equal(new[] { 1L, 5L }, db.GetDataTable("select id from item where id in (@ids) and name in (@names) order by id", pc).Ids());
            pc = new ParameterCollection(db);
            pc.AddArray("ids", new long[0]);
            pc.AddArray("names", new object[0]);
            // Empty arrays are expected to match no row, and an untyped empty array to print as
            // Object.
            Assert.Empty(db.GetDataTable("select id from item where id in (@ids) or name in (@names)", pc).Rows);
            Assert.EndsWith("names|Object|", pc.ToString());
        }
    }
}
