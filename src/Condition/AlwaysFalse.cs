/*
 * A condition that matches no row: its term is "1=0" and it adds no parameters.
 */
namespace cz.belletix.db.Condition
{
    public class AlwaysFalse : Condition
    {
        public AlwaysFalse() : base("y") { }

        public override void AddParameters(ParameterCollection toCollection)
        {
        }

        protected override string GetTerm()
        {
            return "1=0";
        }
    }
}
