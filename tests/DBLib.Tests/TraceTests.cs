/*
 * Checks two ways of recording statements. With IsSqlTrace on, SqlTrace collects each statement's
 * name, time, SQL and parameters as HTML and ends with a total. With IsTrace on, each operation is
 * written as a comma-separated line to the Trace listeners. DatabaseTraceListener stores each line
 * in the trace table through another connection. It splits lines of eight columns into fields and
 * keeps any other line whole in message.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using cz.belletix.db;
using Xunit;

namespace DBLib.Tests
{
    public class TraceTests
    {
        [Fact]
        public void SqlTraceListsEachStatementAndTheTotal()
        {
            var db = Connections.Open("ORACLE");
            db.GetResult("select 1 from dual", null);
            // Nothing is collected before IsSqlTrace is set, so the HTML is empty.
            Assert.Equal("", db.SqlTrace.ToHtml());
            db.IsSqlTrace = true;
            var pc = new ParameterCollection(db);
            pc.Add("id", 1L);
            pc.Add("name", "<i>");
            db.GetDataTable("people", "select name from item where id = @id and name <> @name", pc);
            db.ExecuteNonQuery("delete from item where id = 99", null);
            string html = db.SqlTrace.ToHtml();
            // The heading is the table name when one is given, or else the method name; the time
            // may be written with an exponent.
            Assert.Equal(2, Regex.Matches(html, @"\d\d:\d\d <b>(people|ExecuteNonQuery) \([-\d.E]+ms\)</b><br/>").Count);
            // SQL and values are HTML-encoded, with one parameter per line as name|type|value; the
            // string goes as AnsiString.
            Assert.Contains("select name from item where id = @id and name &lt;&gt; @name<br/>id|Int64|1\r\nname|AnsiString|&lt;i&gt;<br/>", html);
            Assert.Matches(@"Total: <b>[\d.E-]+ms</b>$", html);
            Assert.True(db.SqlTrace.ElapsedTime >= TimeSpan.Zero);
        }

        [Theory, InlineData("ORACLE"), InlineData("MSSQL")]
        public void TraceLinesAreStoredByDatabaseTraceListener(string provider)
        {
            var store = Connections.Open(provider);
            // Empties the table so the counts below see only this test's rows.
            store.ExecuteNonQuery("delete from trace");
            var db = Connections.Open(provider);
            db.IsTrace = true;
            // The traced connection's IDUser goes into the iduser column of each stored line.
            db.IDUser = 7;
            var listener = new DatabaseTraceListener(store, "tests");
            Trace.Listeners.Add(listener);
            try {
                db.GetResult("select count(*) from item", null);
                db.BeginTransaction();
                db.RollbackTransaction();
                // The failed statement is written as an ERROR line whose error text breaks the
                // eight-column form.
                Assert.Throws<DBLibException>(() => db.GetResult("select count(*) from no_such_table", null));
                db.IsTrace = false;
                // Tracing is off, so this query writes no line.
                db.GetResult("select 2 from item", null);
                listener.WriteLine("free text, not a trace line");
                // Durations under 0.0001 s are written with an exponent.
                listener.WriteLine("1," + DateTime.Now.Ticks + ",\"Tiny\",7,5E-05,\"\",\"\",\"\"");
            } finally {
                Trace.Listeners.Remove(listener);
            }
            // Only split lines have ticks; the filter drops ERROR lines, leaving the four
            // operations in order.
            DataTable rows = store.GetDataTable("select created, name, operation, iduser, time, sql from trace where ticks is not null and operation not like 'ERROR%' order by ticks", null);
            Assert.Equal(new object[] { "GetResult", "BeginTransaction", "RollbackTransaction", "Tiny" }, rows.Column("operation").Take(4));
            Assert.Equal(new[] { 7L, 7L, 7L, 7L }, rows.Column("iduser").Take(4).Select(Convert.ToInt64));
            // The 5E-05 duration is stored as 0.00005.
            Assert.Equal(0.00005M, Convert.ToDecimal(rows.Rows[3]["time"]));
            Assert.Equal("select count(*) from item", rows.Rows[0]["sql"]);
            Assert.All(rows.Rows.Cast<DataRow>(), r => Assert.InRange(Convert.ToDecimal(r["time"]), 0M, 5M));
            // A line that is not of eight columns, such as one whose error text holds quotes, is kept whole.
            rows = store.GetDataTable("select created, name, message from trace where message like '%ERROR - GetResult%' or message like 'free text%' order by message", null);
            Assert.Equal(2, rows.Rows.Count);
            Assert.Equal("free text, not a trace line", rows.Rows[1]["message"]);
            rows = store.GetDataTable("select created, name from trace", null);
            // Six rows in all: the four operation lines, the error line and the free text.
            Assert.Equal(6, rows.Rows.Count);
            Assert.All(rows.Rows.Cast<DataRow>(), r => Assert.Equal("tests", r["name"]));
            // Each row carries the listener's name and the time the line was stored.
            Assert.All(rows.Rows.Cast<DataRow>(), r => Assert.True(Math.Abs((Convert.ToDateTime(r["created"]) - DateTime.Now).TotalMinutes) < 1));
        }
    }
}
