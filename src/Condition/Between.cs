namespace cz.belletix.db.Condition
{
    public class Between : Condition
    {
        private object minValue;
        private object maxValue;

        public object MinValue
        {
            get { return minValue; }
            set { minValue = value; }
        }
        public object MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; }
        }
        /// <summary>
        /// Parameter names carry the instance hash code so two Between conditions on the same field
        /// in one query get distinct names, e.g. "minPRICE12345"; unsigned, so no minus sign ends the name.
        /// </summary>
        private string minParamName
        {
            get { return "min" + FieldName + ((uint)GetHashCode()).ToString(); }
        }
        private string maxParamName
        {
            get { return "max" + FieldName + ((uint)GetHashCode()).ToString(); }
        }

        public Between(string FieldName, object minValue, object maxValue)
            : base(FieldName)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
        }

        public override void AddParameters(ParameterCollection toCollection)
        {
            // The names must match the ones GetTerm writes, so both are built from the same
            // properties.
            toCollection.Add(minParamName, minValue);
            toCollection.Add(maxParamName, maxValue);
        }

        protected override string GetTerm()
        {
            return FieldName + " between @" + minParamName + " and @" + maxParamName;
        }

    }


}
