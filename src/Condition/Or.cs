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
                // Empty children give "" rather than "1=1" and are skipped, so a group whose
                // children are all empty ends up as "".
                string term = c.GetFullTerm(false);
                if (term.Length == 0)
                    continue;
                sb.Append(sep);
                sep=" or ";
                sb.Append(term);
            }
            sb.Append(")");
            return sep.Length == 0 ? "" : sb.ToString();
        }
    }
}
