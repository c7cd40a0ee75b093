/*
 * A SQL LIKE condition on a field. The value is used as given, so any % or _ wildcards must
 * already be in it.
 */
namespace cz.belletix.db.Condition
{
    public class Like : SingleParamCondition
    {
        public Like(string FieldName, string value)
            : base(FieldName, value)
        {
        }
        protected override string GetTerm()
        {
            return FieldName + " like @" + ParamName;
        }

        /// <summary>
        /// Takes an explicit parameter name instead of the default name built from the field and
        /// the hash.
        /// </summary>
        public Like(string FieldName, string ParamName, object value)
            : base(FieldName, ParamName, value)
        {
        }
    }
}
