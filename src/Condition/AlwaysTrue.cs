/*
 * A condition that matches every row: its term is " 1=1 " and AddParameters leaves the collection
 * unchanged.
 */
namespace cz.belletix.db.Condition
{
    public class AlwaysTrue : Condition
    {
        public AlwaysTrue() : base("x") { }

        public override void AddParameters(ParameterCollection toCollection)
        {
        }

        protected override string GetTerm()
        {
            return " 1=1 ";
        }
    }
}
