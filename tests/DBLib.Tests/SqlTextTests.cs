/*
 * Checks the SQL text helpers, which return fragments for the current time, a time some seconds
 * ahead, a date literal, an escaped string and a concatenation. On Oracle the fragments are run
 * inside queries. On SQL Server their text is also compared, and each concatenated part is wrapped
 * in isnull so that a null counts as empty.
 */
using System;
using cz.belletix.db;
using Xunit;

namespace DBLib.Tests
{
    public class SqlTextTests
    {
        [Fact]
        public void OracleTextHelpersAreEvaluatedByTheDatabase()
        {
            var db = Connections.WithFamily("ORACLE");
            DateTime now = Convert.ToDateTime(db.GetObject("select " + db.GetSYSDATE() + " from dual", null));
            Assert.True(Math.Abs((now - DateTime.Now).TotalMinutes) < 1);
            decimal days = db.GetDecimalResult("select (" + db.GetSYSDATE(90) + ") - " + db.GetSYSDATE() + " from dual", null);
            // GetSYSDATE(90) lies 90 seconds ahead: the difference is in days, and days × 24 × 60
            // × 60 rounds to 90.
            Assert.Equal(90, Math.Round(days * 24 * 60 * 60));
            var date = new DateTime(2026, 2, 3, 14, 5, 6);
            Assert.Equal(date, Convert.ToDateTime(db.GetObject("select " + db.GetDateStringFormat(date) + " from dual", null)));
            // The escaped text, placed between quotes, reads back unchanged with its apostrophe.
            Assert.Equal("O'Brien", db.GetResult("select '" + db.ConvertToStringDB("O'Brien") + "' from dual", null));
            Assert.Equal("Bob/BOB", db.GetResult("select " + db.GetConcatString("name", "'/'", "norm_name") + " from item where id = 2", null));
            var pc = new ParameterCollection(db);
            pc.Add("id", 2L);
            Assert.Equal("Bob@home", db.GetResult("select " + db.GetConcatString("name", "'@home'") + " from item where id = @id", pc));
        }

        [Fact]
        public void SqlServerConcatenationSkipsNulls()
        {
            var db = Connections.WithItems("MSSQL", new object[] { 1L, null, "Ann" });
            Assert.Equal("isnull(name,'')+isnull(norm_name,'')", db.GetConcatString("name", "norm_name"));
            // The row's norm_name is null, so the parts still join to "Ann/" rather than giving
            // null.
            Assert.Equal("Ann/", db.GetResult("select " + db.GetConcatString("name", "'/'", "norm_name") + " from item", null));
            var pc = new ParameterCollection(db);
            pc.Add("id", 1L);
            Assert.Equal("Ann 14:05", db.GetResult("select " + db.GetConcatString("name", "' 14:05'") + " from item where id = :id", pc));
            // The seconds are added as a fraction of a day, 90/24/60/60.
            Assert.Equal("getdate()+90/24/60/60", db.GetSYSDATE(90));
            Assert.Equal("convert(datetime,'2026-02-03 14:05:06',102)", db.GetDateStringFormat(new DateTime(2026, 2, 3, 14, 5, 6)));
        }
    }
}
