namespace cz.belletix.db.Condition
{
    /// <summary>
    /// Base for conditions that compare a field with exactly one bound value.
    /// </summary>
    public abstract class SingleParamCondition : Condition
    {
        private string mParamName;
        protected string ParamName
        {
            get { return mParamName; }
            set { mParamName = value; }
        }
        private object value;
        public object Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public SingleParamCondition(string FieldName, object value)
            : base(FieldName)
        {
            this.value = value;
            // Default parameter name is the field plus the instance hash, e.g. "NAME4411", keeping
            // names unique per instance; the hash is taken unsigned, as a minus sign would end the
            // parameter name in the SQL.
            ParamName = FieldName + (uint)GetHashCode();
        }

        /// <summary>
        /// An explicit name lets the caller share or control the parameter name; duplicates are
        /// then the caller's concern.
        /// </summary>
        public SingleParamCondition(string FieldName, string ParamName, object value)
            : base(FieldName)
        {
            this.value = value;
            this.ParamName = ParamName;
        }

        public override void AddParameters(ParameterCollection toCollection)
        {
            toCollection.Add(ParamName, value);
        }
    }
}
