using System.Text;
using System.Data.Common;

namespace cz.belletix.db.Condition
{
    /// <summary>
    /// Rozšiřuje Condition pro uložení více podmínek
    /// </summary>
    public class And : MultiCondition
    {
        /// <summary>
        /// Konstruktor prázdné podmínky, je potřeba volat AddCondition()
        /// </summary>
        public And()
        { }
        /// <summary>
        /// Konstruktor podmínky podmínek
        /// </summary>
        /// <param name="Conditions">Podmínky spojené AND</param>
        public And(params Condition[] Conditions)
        {
            // Conditions are added in the given order, which is also the order they appear in the
            // generated text.
            foreach (Condition c in Conditions)
            {
                this.AddCondition(c);
            }
        }
        /// <summary>
        /// Generuje formulaci podmínky s and mezi jednotlivými podmínkami.
        /// </summary>
        protected override string GetTerm()
        {
            // The whole group is wrapped in parentheses so it keeps its meaning when nested inside
            // other conditions; empty conditions are skipped, and with none left the result is "".
            StringBuilder ret = new StringBuilder();
            ret.Append("(");
            string sep = "";
            foreach (Condition c in Conditions)
            {
                string term = c.GetFullTerm(false);
                if (term.Length == 0)
                    continue;
                ret.Append(sep);
                sep = " and ";
                ret.Append(term);
            }
            ret.Append(")");
            return sep.Length == 0 ? "" : ret.ToString();
        }
    }
}
