/*
 * GetDatabaseTime, and AddDatabaseTime on a parameter collection, keep one time for the whole
 * transaction and read a new one after commit.
 */
using System;
using System.Threading;
using cz.belletix.db;
using Xunit;

namespace DBLib.Tests
{
    public class TimeTests
    {
        [Theory, InlineData("ORACLE"), InlineData("MSSQL")]
        public void DatabaseTimeIsFixedInsideATransactionAndFreshOutside(string provider)
        {
            var db = Connections.Open(provider);
            db.BeginTransaction();
            DateTime first = db.GetDatabaseTime();
            Assert.True(Math.Abs((first - DateTime.Now).TotalMinutes) < 1);
            // Waits over a second so that a fresh read would differ from the first.
            Thread.Sleep(1100);
            var pc = new ParameterCollection(db);
            Assert.Equal(first, pc.AddDatabaseTime("now").Value);
            db.CommitTransaction();
            Assert.True(db.GetDatabaseTime() > first);
            db.LanguageCode = "cs";
            // AddLanguageCode takes the LanguageCode set when it is called.
            Assert.Equal("cs", pc.AddLanguageCode("lang").Value);
        }
    }
}
