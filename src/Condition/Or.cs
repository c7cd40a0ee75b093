using System.Text;

namespace cz.belletix.db.Condition
{
    public class Or : MultiCondition
    {
        public Or()
        {
        }
        public Or(params Condition[] Conditions)
            : base()
        {
            foreach (Condition c in Conditions)
            {
                AddCondition(c);
            }
        }

        /// <summary>
        /// Joins the child terms with " or " inside one extra pair of parentheses.
        /// </summary>
        protected override string GetTerm()
        {

            StringBuilder sb = new StringBuilder();
            sb.Append("(");
            string sep = "";
            foreach (Condition c in Conditions)
            {
                sb.Append(sep);
                sep=" or ";
                // Empty children give "" rather than "1=1", so a group whose children are all
                // empty ends up as "()".
                sb.Append(c.GetFullTerm(false));
            }
            sb.Append(")");
            return sb.ToString();
        }
    }
}
