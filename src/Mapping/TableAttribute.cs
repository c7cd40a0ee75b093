using System;
using System.Reflection;

namespace cz.belletix.db.Mapping
{
    /// <summary>
    /// Atribut pro určení jména databázové tabulky a pojmenování sloupce ID záznamu.
    /// </summary>
    public class TableAttribute : Attribute
    {
        /// <summary>
        /// Jméno databázové tabulky, z které je záznam načítaný
        /// </summary>
        private string mTableName;

        /// <summary>
        /// Jméno sloupce ID záznamu
        /// </summary>
        private string mIdColumn;

        /// <summary>
        /// Jméno databázové tabulky, z které je záznam načítaný
        /// </summary>
        public string TableName
        {
            get { return this.mTableName; }
            private set { this.mTableName = value; }
        }

        /// <remarks>
        /// Mapuje databázový view _VW nazpět na table
        /// </remarks>
        public string TableNamePure
        {
            // Only the view name "ZAJISTENI_VW" is mapped back to "ZAJISTENI"; every other name is
            // returned unchanged, and the comparison is case sensitive.
            get { return (this.mTableName == "ZAJISTENI_VW") ? "ZAJISTENI" : this.mTableName; }
        }

        /// <summary>
        /// Jméno sloupce ID záznamu
        /// </summary>
        public string IdColumn
        {
            get { return this.mIdColumn; }
            private set { this.mIdColumn = value; }
        }

        /// <summary>
        /// Both values are fixed at construction because the setters are private.
        /// </summary>
        public TableAttribute(string TableName, string IdColumn)
        {
            this.TableName = TableName;
            this.IdColumn = IdColumn;
        }

        /// <summary>
        /// Vrací atribut Table z objektu obj
        /// </summary>
        /// <param name="obj">objekt, ze ktereho atribut vezmeme</param>
        /// <returns>Atribut typu TableAttribute</returns>
        public static TableAttribute GetTableAttribute(object obj)
        {
            object[] attributes = obj.GetType().GetCustomAttributes(typeof(TableAttribute), true);
            // Exactly one TableAttribute is required, counting inherited ones; none or more than
            // one throws.
            if (attributes.Length != 1)
            {
                throw new Exception("Invalid table mapping!");
            }
            return (TableAttribute)attributes[0];
        }
    }
}
