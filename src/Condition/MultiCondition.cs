/*
 * Base for a group of conditions. It holds child conditions in the order they were added and
 * forwards AddParameters to each child in that order. A subclass joins the children's text in
 * GetTerm.
 */
using System.Collections.Generic;

namespace cz.belletix.db.Condition
{
    public abstract class MultiCondition : Condition
    {
        private List<Condition> mConditions = new List<Condition>();
        public List<Condition> Conditions
        {
            get { return mConditions; }
        }

        /// <summary>
        /// Lists the direct children first and then each nested group's descendants. For Or(A,
        /// Or(B, C)) the result is A, the inner Or, B, C. A new list is built on every call.
        /// </summary>
        public List<Condition> AllConditions
        {
            get
            {
                List<Condition> res = new List<Condition>();
                res.AddRange(Conditions);
                foreach (Condition c in Conditions)
                {
                    if (c is MultiCondition)
                    {
                        res.AddRange((c as MultiCondition).AllConditions);
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// The group's field name is "", because a group has no single field.
        /// </summary>
        public MultiCondition()
            : base("")
        {
        }
        public void AddCondition(Condition c)
        {
            mConditions.Add(c);
        }
        public override void AddParameters(ParameterCollection toCollection)
        {
            foreach (Condition c in mConditions)
            {
                c.AddParameters(toCollection);
            }
        }
    }
}
