/*
 * Base type for one piece of a SQL WHERE clause. Each subclass writes its own text in GetTerm and
 * supplies the matching values in AddParameters. GetFullTerm wraps that text in parentheses and
 * can prefix it with a sub-select. Callers must add the parameters from the same instance whose
 * term they use, or the names in the text will not match any parameter.
 */
namespace cz.belletix.db.Condition
{
    public abstract class Condition
    {
        protected string mFieldName;

        public string FieldName
        {
            get { return mFieldName; }
            set { mFieldName = value; }
        }

        /// <summary>
        /// Starts as "", so IsSubSelect is false until a non-empty prefix is set.
        /// </summary>
        private string mSubSelect = "";

        public virtual string SubSelect
        {
            get { return mSubSelect; }
            set { mSubSelect = value; }
        }

        public bool IsSubSelect
        {
            get
            {
                return mSubSelect.Length > 0;
            }
        }

        public Condition(string FieldName)
        {
            mFieldName = FieldName;
        }

        public virtual string GetFullTerm(bool EmptyToTrue)
        {
            string result = GetTerm();
            // An empty term becomes "1=1" only when EmptyToTrue is set. Otherwise GetFullTerm
            // returns "", and a caller can drop the condition.
            if (result.Length == 0)
            {
                if (EmptyToTrue)
                {
                    result = "1=1";
                }
            }
            if (result.Length > 0)
            {
                // With SubSelect "ID in (select ID from T where " and term "A=@p", this gives "
                // (ID in (select ID from T where A=@p)) ". The extra ")" closes the sub-select.
                return " (" + SubSelect + result + (IsSubSelect ? ")" : "") + ") ";
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Přidá parametry do kolekce parametrů
        /// </summary>
        /// <param name="toCollection">Kolekce do které se přidávají parametry</param>
        public abstract void AddParameters(ParameterCollection toCollection);

        /// <summary>
        /// Metoda vrací textovou podoblu podmínky
        /// </summary>
        protected abstract string GetTerm();
    }
}
