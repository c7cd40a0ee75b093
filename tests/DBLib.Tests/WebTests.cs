/*
 * Checks the Db class that web pages use. Within one HTTP request it hands out the same connection
 * of each kind. Main, DWH, Rtl and TS are OracleConnection objects, and DB, WF, KZ and COV are
 * DBLib instances of fixed provider types. The Close methods close them, and a new request gets
 * new objects. The requests are made up in code by setting HttpContext.Current.
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using cz.belletix.db;
using cz.belletix.isor.Frame;
using Oracle.DataAccess.Client;
using Xunit;

namespace DBLib.Tests
{
    public class WebTests
    {
        static WebTests()
        {
            // Under Mono, System.Web reads the configuration of a hosted application once it starts: the tests
            // run as the web application at "/" of their folder, whose Web.config is a copy of their App.config.
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
        }

        /// <summary>
        /// Each call starts a new request with an empty context, so nothing kept for the previous
        /// request is found.
        /// </summary>
        static void NewRequest() =>
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));

        /// <summary>
        /// Runs the SQL on a raw connection and returns the first column of the first row.
        /// </summary>
        static object Query(OracleConnection connection, string sql) => new OracleCommand(sql, connection).ExecuteScalar();

        [Fact]
        public void DbKeepsOneConnectionOfEachKindPerRequest()
        {
            // Reads the connection strings before any getter is used.
            Db.InitConnectionString();
            NewRequest();
            OracleConnection main = Db.GetConnection();
            Assert.Same(main, Db.GetConnection());
            // The main connection's session already has the sort setting applied.
            Assert.Equal("XCZECH_PUNCTUATION", Query(main, "select @NLS_SORT from dual"));
            OracleConnection dwh = Db.GetConnectionDWH();
            Assert.Same(dwh, Db.GetConnectionDWH());
            Assert.NotSame(main, dwh);
            Assert.Equal(1L, System.Convert.ToInt64(Query(dwh, "select count(*) from dual")));
            OracleConnection rtl = Db.GetConnectionRtl(), ts = Db.GetConnectionTS();
            Assert.Same(rtl, Db.GetConnectionRtl());
            Assert.Same(ts, Db.GetConnectionTS());
            Assert.NotSame(rtl, ts);
            Assert.NotSame(main, rtl);
            Assert.Equal(2L, System.Convert.ToInt64(Query(rtl, "select 2 from dual")));
            Assert.Equal(3L, System.Convert.ToInt64(Query(ts, "select 3 from dual")));

            cz.belletix.db.DBLib lib = Db.GetConnectionDB();
            Assert.Same(lib, Db.GetConnectionDB());
            Assert.Equal("XCZECH_PUNCTUATION", lib.GetResult("select @NLS_SORT from dual", null));
            Assert.IsType<OracleLibSeq>(Db.GetConnectionWF());
            Assert.IsType<OracleLib>(Db.GetConnectionKZ());
            Assert.IsType<SQLLib>(Db.GetConnectionCOV());
            Assert.Same(Db.GetConnectionCOV(), Db.GetConnectionCOV());
            Assert.Equal(2, Db.GetConnectionCOV().GetLongResult("select 1 + 1", null));
            // WF is an OracleLibSeq, so its IdGen draws from its sequence.
            Assert.True(Db.GetConnectionWF().IdGen("web", null) > 0);
            Assert.Equal(1, Db.GetConnectionKZ().GetLongResult("select 1 from dual", null));

            Db.CloseConnection();
            Db.CloseConnectionDWH();
            Db.CloseConnectionDB();
            Db.CloseConnectionWF();
            Db.CloseConnectionRtl();
            Db.CloseConnectionTS();
            // The four raw connections are closed once their Close methods have run.
            Assert.Equal(ConnectionState.Closed, main.State);
            Assert.Equal(ConnectionState.Closed, dwh.State);
            Assert.Equal(ConnectionState.Closed, rtl.State);
            Assert.Equal(ConnectionState.Closed, ts.State);

            NewRequest();
            // After a new request the getters open new objects instead of returning the closed
            // ones.
            Assert.NotSame(main, Db.GetConnection());
            Assert.NotSame(lib, Db.GetConnectionDB());
            Db.CloseConnection();
        }
    }
}
