/*
 * A strictly-less condition, such as "AGE<@AGE4411". The inherited AddParameters adds the value
 * under the same parameter name.
 */
namespace cz.belletix.db.Condition
{
    public class Lower: SingleParamCondition
    {
        public Lower(string FieldName, object value)
            : base(FieldName, value)
        {
        }
        public Lower(string FieldName, string ParamName, object value)
            : base(FieldName, ParamName, value)
        {
        }

        protected override string GetTerm()
        {
            return FieldName + "<@" + ParamName;
        }
    }
}
