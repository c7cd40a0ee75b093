using System;
using cz.belletix.db;
using Xunit;

namespace DBLib.Tests
{
    public class ReadTests
    {
        [Theory, InlineData("ORACLE"), InlineData("MSSQL")]
        public void ReadsWithAndWithoutParameters(string provider)
        {
            var db = Connections.WithItems(provider, new object[] { 1L, null, "one" }, new object[] { 2L, 1L, "two" });
            var pc = new ParameterCollection(db);
            pc.Add("name", "two");
            var dt = db.GetDataTable("select id, name from item where name = @name", pc);
            Assert.Equal(1, dt.Rows.Count);
            Assert.Equal(2L, Convert.ToInt64(dt.Rows[0]["id"]));
            Assert.Equal(2, db.GetDataTable("all", "select * from item", null).Rows.Count);
        }
    }
}
