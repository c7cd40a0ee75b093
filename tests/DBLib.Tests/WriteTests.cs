/*
 * Checks writes and transactions on DBLib. ExecuteNonQuery returns the affected row count and
 * joins an open transaction. BeginTransaction reports whether it opened one, and a failing
 * statement rolls back the open transaction. OnJournalEvent reports transactions, commands and
 * procedures. IdGen counts up per entity name, and OracleLibSeq draws every name from one
 * sequence.
 */
using System.Collections.Generic;
using cz.belletix.db;
using Xunit;

namespace DBLib.Tests
{
    public class WriteTests
    {
        [Fact]
        public void ExecuteNonQueryCountsAndJoinsAnOpenTransaction()
        {
            var db = Connections.WithFamily("ORACLE");
            Assert.Equal(2, db.ExecuteNonQuery("update item set name = 'x' where parent_id = 1", null));
            // Returns true when it opens a transaction and false when one is already open, which
            // it keeps.
            Assert.True(db.BeginTransaction());
            Assert.False(db.BeginTransaction());
            Assert.Equal(5, db.ExecuteNonQuery("delete from item", null));
            Assert.True(db.IsTransactionOpen);
            // Undoes the delete, so all five rows remain.
            db.TryRollbackTransaction();
            Assert.Equal(5, db.GetLongResult("select count(*) from item", null));
            db.BeginTransaction();
            db.ExecuteNonQuery("delete from item where id = 5");
            db.CommitTransaction();
            Assert.Equal(4, db.GetLongResult("select count(*) from item", null));
        }

        [Theory, InlineData("ORACLE"), InlineData("MSSQL")]
        public void FailureRollsTheOpenTransactionBack(string provider)
        {
            var db = Connections.WithFamily(provider);
            var pc = new ParameterCollection(db);
            pc.Add("parent", 1L);
            Assert.Equal(2, db.ExecuteNonQuery("update item set name = 'x' where parent_id = @parent", pc));
            db.BeginTransaction();
            Assert.Equal(5, db.ExecuteNonQuery("delete from item", null));
            // The failed insert rolls back the open transaction, so the delete is undone and
            // IsTransactionOpen turns false.
            Assert.Throws<DBLibException>(() => db.ExecuteNonQuery("insert into no_such_table values (1)", null));
            Assert.False(db.IsTransactionOpen);
            Assert.Equal(5, db.GetLongResult("select count(*) from item", null));
            if (provider == "ORACLE") {
                // The server ends the session, and its transaction, so the rollback fails as well.
                db.BeginTransaction();
                // Afterwards the instance reports no open transaction, and the next query still
                // reads five rows.
                Assert.Throws<DBLibException>(() => db.ExecuteNonQuery("kill connection_id()", null));
                Assert.False(db.IsTransactionOpen);
                Assert.Equal(5, db.GetLongResult("select count(*) from item", null));
            }
        }

        [Fact]
        public void JournalSeesTransactionsCommandsAndProcedures()
        {
            var db = Connections.Open("ORACLE");
            var seen = new List<string>();
            var args = new ParameterCollection(db);
            // Each event is recorded as type:sql, with ":args" when the collection passed is args.
            db.OnJournalEvent += (sender, type, sql, pc) => seen.Add(type + ":" + sql + (pc == args ? ":args" : ""));
            db.ExecuteNonQuery("delete from item where id = 99", null);
            db.BeginTransaction();
            args.AddString("module_name", "orders");
            args.AddString("action_name", "save");
            db.ExecuteProcedure("DBMS_APPLICATION_INFO.SET_MODULE", args);
            Assert.Equal("orders", db.GetResult("select @module_name from dual", null));
            db.RollbackTransaction();
            Assert.Throws<DBLibException>(() => db.ExecuteProcedure("no_such_procedure", null));
            // Outside a transaction, ExecuteNonQuery is journaled inside its own Begin and Commit.
            // The failed procedure opens a transaction and rolls it back. GetResult adds no
            // entries.
            Assert.Equal(new[] {
                "BeginTransaction:", "ExecuteNonQuery:delete from item where id = 99", "Commit:",
                "BeginTransaction:", "ExecuteProcedure:DBMS_APPLICATION_INFO.SET_MODULE:args", "Rollback:",
                "BeginTransaction:", "Rollback:" }, seen);
        }

        [Theory, InlineData("ORACLE"), InlineData("MSSQL")]
        public void IdGenCountsPerEntity(string provider)
        {
            var db = Connections.Open(provider);
            long first = db.IdGen("order", "web");
            Assert.True(first > 0);
            // The second argument differs, but the "order" counter continues.
            Assert.Equal(first + 1, db.IdGen("order", null));
            // Each "invoice" call is one above the call before it.
            Assert.Equal(db.IdGen("invoice", "") + 1, db.IdGen("invoice", ""));
        }

        [Fact]
        public void OracleLibSeqTakesIdsFromItsSequence()
        {
            var db = Connections.Open("ORACLESEQ");
            long first = db.IdGen("order", null);
            // One sequence serves all names, so "invoice" follows "order".
            Assert.Equal(first + 1, db.IdGen("invoice", null));
            // Reading global_seq directly continues the same count, so this sequence is the one
            // IdGen uses.
            Assert.Equal(first + 2, db.GetLongResult("select global_seq.nextval from dual", null));
            var other = new OracleLibSeq(Connections.Oracle, "other_seq");
            Assert.Equal("other_seq", other.SequenceName);
            // A sequence named in the constructor replaces the default and is expected to give ids
            // of at least 1000.
            Assert.True(other.IdGen("order", null) >= 1000);
        }
    }
}
