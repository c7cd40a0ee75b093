/*
 * Runs the DBLib read methods against Oracle and SQL Server on the same item table. It covers
 * table reads, filling an existing table, the scalar getters and their fallbacks, one page of a
 * sorted result, and trees built from parent links. The data holds five items with ids 1 to 5:
 * Ann, Bob, Dan and Eva are ids 1, 2, 4 and 5. Items 2 and 3 have parent 1, item 4 has parent 2,
 * and items 1 and 5 have no parent.
 */
using System.Data;
using System.Linq;
using cz.belletix.db;
using Xunit;

namespace DBLib.Tests
{
    public class ReadTests
    {
        [Theory, InlineData("ORACLE"), InlineData("MSSQL")]
        public void ReadsTablesAndScalars(string provider)
        {
            var db = Connections.WithFamily(provider);
            var pc = new ParameterCollection(db);
            pc.Add("parent", 1L);
            // Only ids 2 and 3 have parent 1.
            Assert.Equal(new[] { 2L, 3L }, db.GetDataTable("select id from item where parent_id = @parent order by id", pc).Ids());
            DataTable named = db.GetDataTable("people", "select name from item where id < 3 order by id", null);
            Assert.Equal("people", named.TableName);
            Assert.Equal(new object[] { "Ann", "Bob" }, named.Column("name"));
            var filled = new DataTable("filled");
            filled.Columns.Add("name", typeof(string));
            filled.Rows.Add("stale");
            // FillDataTable drops the rows the table already held, so the "stale" row is gone and
            // only Eva is left.
            db.FillDataTable(filled, "select name from item where id = 5", null);
            Assert.Equal(new object[] { "Eva" }, filled.Column("name"));
            pc = new ParameterCollection(db);
            pc.Add("id", 4L);
            Assert.Equal("Dan", db.GetObject("select name from item where id = @id", pc));
            Assert.Equal("Ann", db.GetResult("select name from item where id = 1", null));
            Assert.Equal(5, db.GetLongResult("select count(*) from item", null));
            // When the value is not a number, such as a name, GetLongResult gives long.MinValue
            // instead of throwing.
            Assert.Equal(long.MinValue, db.GetLongResult("select name from item where id = 1", null));
            Assert.Equal(5M, db.GetDecimalResult("select max(id) from item", null));
            // GetDecimalResult falls back to -1 in the same case.
            Assert.Equal(-1M, db.GetDecimalResult("select name from item where id = 1", null));
        }

        [Theory, InlineData("ORACLE"), InlineData("MSSQL")]
        public void FailingStatementThrowsWithSqlAndParameters(string provider)
        {
            var db = Connections.Open(provider);
            var pc = new ParameterCollection(db);
            pc.Add("id", 7);
            var e = Assert.Throws<DBLibException>(() => db.GetDataTable("select * from no_such_table where id = @id", pc));
            Assert.Contains("no_such_table", e.Sql);
            // ParValues lists each parameter as name|type|value; 7 was added as an int, so its
            // type is Int32.
            Assert.Equal("id|Int32|7", e.ParValues);
            Assert.Throws<DBLibException>(() => db.GetObject("select nonsense(", null));
        }

        [Theory, InlineData("ORACLE"), InlineData("MSSQL")]
        public void ReadsOnePageInTheGivenOrder(string provider)
        {
            var db = Connections.WithFamily(provider);
            // Sorted by "id desc" the rows are 5, 4, 3, 2, 1; starting at 2 and taking 3 gives 4,
            // 3, 2, so the start is counted from 1.
            DataTable page = db.GetDataTable("select id, name from item", null, "id desc", 2, 3);
            Assert.Equal(new[] { 4L, 3L, 2L }, page.Ids());
            // Starting at row 5 with room for 10 leaves only the last row, id 1.
            Assert.Equal(new[] { 1L }, db.GetDataTable("select id from item", null, "id desc", 5, 10).Ids());
        }

        [Theory, InlineData("ORACLE"), InlineData("MSSQL")]
        public void ReadsATreeWithEachChildAfterItsParent(string provider)
        {
            var db = Connections.WithFamily(provider);
            // The first query gives the roots and the second all rows. Children are matched by
            // parent_id to id, and each child is placed straight after its parent, depth first. A
            // level column is added that starts at 1 for roots.
            DataTable tree = db.GetHierarchy("select id, parent_id, name from item where parent_id is null order by id", new ParameterCollection(db),
                "select id, parent_id, name from item order by id", new ParameterCollection(db), "id", "parent_id");
            Assert.Equal(new[] { 1L, 2L, 4L, 3L, 5L }, tree.Ids());
            Assert.Equal(new long[] { 1, 2, 3, 2, 1 }, tree.Column("level").Select(System.Convert.ToInt64));

            const string sql = "select id, parent_id, name from item";
            // This overload takes one query, an order clause and a start value; DBNull as the
            // start takes the rows with a null parent as roots.
            tree = db.GetHierarchy(sql, null, "order by id", "id", "parent_id", System.DBNull.Value);
            Assert.Equal(new[] { 1L, 2L, 4L, 3L, 5L }, tree.Ids());
            tree = db.GetHierarchy(sql, null, "order by id", "id", "parent_id", 2L);
            // Starting at 2 gives item 2 and its child 4, with levels counted from the start row.
            Assert.Equal(new[] { 2L, 4L }, tree.Ids());
            Assert.Equal(new long[] { 1, 2 }, tree.Column("level").Select(System.Convert.ToInt64));
            // With no start every row is a root, and the descendants follow again below their parents.
            tree = db.GetHierarchy(sql, null, "order by id", "id", "parent_id", null);
            // Traced: root 1 is followed by 2, 4, 3; root 2 by 4; roots 3, 4 and 5 have no further
            // descendants after them.
            Assert.Equal(new[] { 1L, 2L, 4L, 3L, 2L, 4L, 3L, 4L, 5L }, tree.Ids());
        }
    }
}
