/*
 * Checks, through the Oracle provider, that each kind of condition selects the expected ids from
 * the five family rows, building its SQL term and its parameters from the same condition object.
 */
using cz.belletix.db;
using cz.belletix.db.Condition;
using Xunit;
using Eq = cz.belletix.db.Condition.Equals;

namespace DBLib.Tests
{
    public class ConditionTests
    {
        [Fact]
        public void ConditionsSelectTheRightRows()
        {
            var db = Connections.WithFamily("ORACLE");
            var sub = new Eq("name", "Bob") { SubSelect = "id in (select parent_id from item where " };
            // An empty And is expected to select every row on its own, yet to drop out inside an
            // Or, which then selects only id 2; the sub-select case expects Ann, id 1, the parent
            // of Bob.
            var cases = new (Condition, long[])[] {
                (new Eq("id", 2L), new[] { 2L }),
                (new NotEquals("id", 2L), new[] { 1L, 3L, 4L, 5L }),
                (new Greater("id", 3L), new[] { 4L, 5L }),
                (new GreaterEqual("id", 3L), new[] { 3L, 4L, 5L }),
                (new Lower("id", 3L), new[] { 1L, 2L }),
                (new LowerEqual("id", 3L), new[] { 1L, 2L, 3L }),
                (new Like("name", "B%"), new[] { 2L }),
                (new LikeNormalized("norm_name", "čen%"), new[] { 3L }),
                (new In("id", new long[] { 1, 5 }), new[] { 1L, 5L }),
                (new NotIn("name", new[] { "Ann", "Bob" }), new[] { 3L, 4L, 5L }),
                (new Between("id", 2L, 4L), new[] { 2L, 3L, 4L }),
                (new And(new Greater("id", 1L), new Lower("id", 4L)), new[] { 2L, 3L }),
                (new Or(new Eq("id", "p1", 1L), new And(new Eq("id", "p5", 5L), new AlwaysTrue())), new[] { 1L, 5L }),
                (new AlwaysTrue(), new[] { 1L, 2L, 3L, 4L, 5L }),
                (new AlwaysFalse(), new long[0]),
                (new And(), new[] { 1L, 2L, 3L, 4L, 5L }),
                (new Or(new And(), new Eq("id", 2L)), new[] { 2L }),
                (sub, new[] { 1L }),
            };
            foreach (var (condition, expected) in cases) {
                var pc = new ParameterCollection(db);
                condition.AddParameters(pc);
                // GetFullTerm gives the SQL text and AddParameters fills the markers in it, so
                // each case gets a fresh collection and no parameter from an earlier case is
                // carried over.
                Assert.Equal(expected, db.GetDataTable("select id from item where " + condition.GetFullTerm(true) + " order by id", pc).Ids());
            }
          
        }
    }
}
