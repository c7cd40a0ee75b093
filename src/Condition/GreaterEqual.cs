/*
 * A greater-or-equal condition, written as "FIELD >=@name". The inherited AddParameters adds the
 * value under that same parameter name.
 */
namespace cz.belletix.db.Condition
{
    public class GreaterEqual: SingleParamCondition
    {
        public GreaterEqual(string FieldName, object value)
            : base(FieldName, value)
        {
        }
        public GreaterEqual(string FieldName, string ParamName, object value)
            : base(FieldName, ParamName, value)
        {
        }

        protected override string GetTerm()
        {
            return FieldName + " >=@" + ParamName;
        }
    }
}
