using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;

namespace cz.belletix.db
{
    /// <summary>
    /// Třída pro práci s poľem hodnot v query
    /// </summary>
    public class DBMultiParameter : DbParameter
    {
        /// <summary>
        /// Objekt DBLib
        /// </summary>
        private DBLib DB;

        /// <summary>
        /// Jméno
        /// </summary>
        private string mName;

        /// <summary>
        /// Jméno
        /// </summary>
        public override string ParameterName
        {
            get
            {
                return this.mName;
            }
            set
            {
                this.mName = value;
            }
        }

        private List<object> parValues = new List<object>();

        /// <summary>
        /// Konstruktor pro parametr s explicitně zadanými hodnotami.
        /// </summary>
        /// <param name="DB">Objekt DBLib, nutný kvůli správnému vytvoření DbParameter.</param>
        /// <param name="Name">Jméno parametru</param>
        /// <param name="values">Seznam hodnot</param>
        public DBMultiParameter(DBLib DB, string Name, params object[] values)
        {
            // The DBLib instance is kept so GetParameters can create provider-specific parameters
            // for each element.
            this.DB = DB;
            this.mName = Name;
            // Values are copied into the list in the order given; that order fixes the numeric
            // suffix of each generated name.
            foreach (object o in values)
            {
                parValues.Add(o);
            }
        }

        /// <summary>
        /// Konstruktor pro parametr s explicitně zadanými hodnotami.
        /// </summary>
        /// <param name="DB">Objekt DBLib, nutný kvůli správnému vytvoření DbParameter.</param>
        /// <param name="Name">Jméno parametru</param>
        /// <param name="values">Seznam hodnot</param>
        public DBMultiParameter(DBLib DB, string Name, params long[] values)
        {
            this.DB = DB;
            this.mName = Name;
            // Each long is boxed into the shared object list, so later code treats both
            // constructors alike.
            foreach (long o in values)
            {
                parValues.Add(o);
            }
        }

        /// <summary>
        /// Vygeneruje pro vlastní parametr seznam hodnot pro dotaz IN.
        /// </summary>
        /// <param name="paramPrefix">Prefix pro označení vlastního jména parametru, obvykle je to ':' nebo '@'.</param>
        public string GetInString(string paramPrefix)
        {
            StringBuilder ret = new StringBuilder();
            // An empty value list yields an empty string; ParameterCollection.AddArray pads empty
            // input to one element so the IN clause is never left empty.
            for (int i = 0; i < parValues.Count; i++)
            {
                if (i > 0)
                {
                    ret.Append(", ");
                }
                ret.Append(paramPrefix);
                ret.Append(GetName(i));
            }
            return ret.ToString();
        }

        /// <summary>
        /// Vytvoří jméno parametru ve tvaru "Jmeno_cislo"
        /// </summary>
        /// <param name="num">Číslo parametru</param>
        private string GetName(int num)
        {
            return mName + "_" + num;
        }

        /// <summary>
        /// Vrací dbParametr ve tvaru, který SQL provider očekává.
        /// </summary>
        public DbParameter[] GetParameters()
        {
            var pCol = new ParameterCollection(DB);
            for (int i = 0; i < parValues.Count; i++)
            {
                pCol.Add(GetName(i), parValues[i]);
            }
            return pCol.ToArray();
        }

        #region nepotřebné vlastnosti a metody

        public override System.Data.DbType DbType
        {
            get
            {
                return System.Data.DbType.Object;
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public override System.Data.ParameterDirection Direction
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public override bool IsNullable
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public override void ResetDbType()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override int Size
        {
            get
            {
                // Size reports the number of values, not a byte length; GetSerialized writes this
                // count into the Size attribute.
                return parValues.Count;
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public override string SourceColumn
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public override bool SourceColumnNullMapping
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public override System.Data.DataRowVersion SourceVersion
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        #endregion

        /// <summary>
        /// Seznam hodnot parametru. Používá se ve funkci ParameterCollection.GetSerialized() a ParameterCollection.FillFromSerialized.
        /// </summary>
        public object[] Values
        {
            get
            {
                // A copy is returned, so changing the array does not change the parameter's
                // values.
                return this.parValues.ToArray();
            }
        }

        /// <summary>
        /// Hodnota - hodnoty oddělené čárkou, nastavení neimplementováno!
        /// </summary>
        public override object Value
        {
            get
            {
                // Produces values joined by commas with no spaces, for example "1,2,3"; this is
                // used for display and logging, not for binding.
                StringBuilder ret = new StringBuilder();
                string sep = "";
                foreach (object o in parValues)
                {
                    ret.Append(sep);
                    sep = ",";
                    // A null element, which AddArray(object[]) stores for no values, adds nothing.
                    ret.Append(o);
                }

                return ret.ToString();
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }
    }
}
