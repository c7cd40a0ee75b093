/*
 * Builds the column-to-property map that ties a mapped object to database columns.
 * GetColumnAttributes reflects over the object's runtime type and takes the first ColumnAttribute
 * on each public property. It keys that property by the attribute's column name, or by the
 * property name when no column name is given.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace cz.belletix.db.Mapping
{
    public class ColumnAttribute : Attribute
    {
        /// <summary>
        /// Jméno databázového sloupce
        /// </summary>
        private string mColumnName;

        /// <summary>
        /// Jméno databázového sloupce
        /// </summary>
        public string ColumnName
        {
            get { return mColumnName; }
            set { mColumnName = value; }
        }

        public ColumnAttribute(string ColumnName)
        {
            this.ColumnName = ColumnName;
        }

        /// <summary>
        /// Leaves ColumnName null, so GetColumnAttributes maps the property under its own name.
        /// </summary>
        public ColumnAttribute()
        {
        }

        /// <summary>
        /// Získání mapování sloupců na vlastnosti objektu
        /// </summary>
        public static Dictionary<string, PropertyInfo> GetColumnAttributes(object value)
        {
            Dictionary<string, PropertyInfo> ret = new Dictionary<string, PropertyInfo>();
            PropertyInfo[] properties = value.GetType().GetProperties();
            foreach (PropertyInfo pi in properties)
            {
                object[] attributes = pi.GetCustomAttributes(typeof(ColumnAttribute), true);
                if (attributes.Length > 0)
                {
                    ColumnAttribute attr = (ColumnAttribute)attributes[0];
                    if (string.IsNullOrEmpty(attr.ColumnName))
                    {
                        // For example, an unnamed [Column] on property Id maps as "Id".
                        attr.ColumnName = pi.Name;
                    }
                    // Add throws when two properties resolve to the same column name. Keys use the
                    // default case-sensitive comparer, so "ID" and "Id" stay distinct.
                    ret.Add(attr.ColumnName, pi);
                }
            }

            // An object with no marked property cannot be mapped, so an empty map throws instead
            // of being returned.
            if (ret.Count == 0)
            {
                throw new Exception("No column mapping!");
            }
            return ret;
        }
    }
}
