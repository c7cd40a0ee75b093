/*
 * Checks how DBLib instances are created: by provider name through Connections.Open, or through
 * DBLib.CreateDBLib with a provider, an init command and a connection string. A provider can also
 * be given as an assembly file and a full type name. The tests expect the init command to hold on
 * every session that its instance opens, and not on other instances. They also expect OracleLib to
 * tag its sessions with IDUser, ModuleName and ActionName.
 */
using System;
using cz.belletix.db;
using Xunit;

namespace DBLib.Tests
{
    /// <summary>A provider that an application ships in its own file.</summary>
    public class PluginLib : OracleLib { }

    public class ProviderTests
    {
        [Fact]
        public void CreatesEachProviderAndRunsTheInitCommandOnEveryOpen()
        {
            Assert.IsType<OracleLib>(Connections.Open("ORACLE"));
            // Provider names match without regard to case, so "oracleseq" gives OracleLibSeq.
            Assert.IsType<OracleLibSeq>(Connections.Open("oracleseq"));
            Assert.IsType<SQLLib>(Connections.Open("MSSQL"));
            var db = cz.belletix.db.DBLib.CreateDBLib("ORACLE", "ALTER SESSION SET NLS_SORT = 'XCZECH_PUNCTUATION'", Connections.Oracle);
            Assert.Equal("XCZECH_PUNCTUATION", db.GetResult("select @NLS_SORT from dual", null));
            // The query is asked twice to show that the setting is present on each session the
            // instance opens, not only on the first.
            Assert.Equal("XCZECH_PUNCTUATION", db.GetResult("select @NLS_SORT from dual", null));
            // A separately opened instance has no init command, so the same query reads empty.
            Assert.Equal("", Connections.Open("ORACLE").GetResult("select @NLS_SORT from dual", null));
        }

        [Fact]
        public void LoadsAProviderFromAFileAndRejectsUnknownOnes()
        {
            // The provider string is "file, full type name", and the instance created is the
            // PluginLib declared above.
            var db = cz.belletix.db.DBLib.CreateDBLib("DBLib.Tests.dll, DBLib.Tests.PluginLib", "", Connections.Oracle);
            Assert.Equal(typeof(PluginLib).FullName, db.GetType().FullName);
            Assert.Equal(1, db.GetLongResult("select 1 from dual", null));
            // The name is reported upper-cased, so "db2" appears as "DB2" in the message.
            Assert.Contains("Unknown DB provider \"DB2\"", Assert.Throws<Exception>(() => cz.belletix.db.DBLib.CreateDBLib("db2", "", "")).Message);
            Assert.Contains("Failed to create instance", Assert.Throws<Exception>(
                () => cz.belletix.db.DBLib.CreateDBLib("DBLib.Tests.dll, DBLib.Tests.NoSuchLib", "", "")).Message);
        }

        [Fact]
        public void OracleLibTagsEverySessionItOpens()
        {
            var db = Connections.Open("ORACLE");
            db.IDUser = 42;
            db.ModuleName = "orders";
            Assert.Equal("42", db.GetResult("select @client_info from dual", null));
            Assert.Equal("orders", db.GetResult("select @module_name from dual", null));
            // ActionName was never set on this instance, so the action reads empty.
            Assert.Equal("", db.GetResult("select @action_name from dual", null));
            var plain = Connections.Open("ORACLE");
            plain.ActionName = "list";
            // IDUser is set per instance, so this second session carries no client info.
            Assert.Equal("", plain.GetResult("select @client_info from dual", null));
            Assert.Equal("list", plain.GetResult("select @action_name from dual", null));
        }
    }
}
