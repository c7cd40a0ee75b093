/*
 * Builds a "FIELD in (...)" condition with one named parameter for each value. GetTerm and
 * AddParameters both build names through GetName with the same index. Because of this, the
 * placeholders in the text and the added parameters match one to one and in order.
 */
using System.Linq;
using System.Text;

namespace cz.belletix.db.Condition
{
    public class In : Condition
    {
        /// <summary>
        /// Holds the values as object, so every constructor shares the same storage and the loops
        /// below.
        /// </summary>
        private object[] values;

        /// <summary>
        /// When an object[] is passed directly, the array itself is kept. Later changes to its
        /// elements therefore appear in both the term and the parameters.
        /// </summary>
        public In(string FieldName, params object[] values)
            : base(FieldName)
        {
            this.values = values;
        }
        /// <summary>
        /// Boxes each long into a new object array. Changes to the caller's array after
        /// construction have no effect.
        /// </summary>
        public In(string FieldName, long[] longValues)
            : base(FieldName)
        {
            this.values = new object[longValues.Length];
            for (int i = 0; i < longValues.Length; i++)
            {
                this.values[i] = longValues[i];
            }
        }
        /// <summary>
        /// Copies the string references into a new object array, just as the long overload does.
        /// </summary>
        public In(string FieldName, string[] stringValues)
            : base(FieldName)
        {
            this.values = new object[stringValues.Length];
            for (int i = 0; i < stringValues.Length; i++)
            {
                this.values[i] = stringValues[i];
            }
        }
        /// <summary>
        /// Name is field, index and instance hash, e.g. "ID_0_7731", unique per instance and
        /// position; the hash is unsigned, so no minus sign ends the name.
        /// </summary>
        private string GetName(int num)
        {
            return FieldName + "_" + num + "_" + (uint)GetHashCode();
        }

        /// <summary>
        /// Adds one parameter per value, in index order. An empty array adds nothing.
        /// </summary>
        public override void AddParameters(ParameterCollection toCollection)
        {
            for (int i = 0; i < values.Length; i++)
            {
                toCollection.Add(GetName(i), values[i]);
            }
        }

        protected override string GetTerm()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(FieldName);
            sb.Append(" in (");
            string sep = "";
            // With three values on ID the loop gives "ID in (@ID_0_h,@ID_1_h,@ID_2_h)", where h is
            // the hash. sep is empty only before the first item, and an empty array yields "ID in
            // ()".
            for (int i = 0; i < values.Length; i++)
            {
                sb.Append(sep);
                sep = ",";
                sb.Append("@" + GetName(i));
            }
            sb.Append(")");
            return sb.ToString();
        }

    }
}
