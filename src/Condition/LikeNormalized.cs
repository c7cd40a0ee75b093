/*
 * A LIKE condition whose two-argument constructor passes the value through RemoveDiacritics first.
 * That reduces the value to upper-case letters, digits and the wildcards % and _.
 */
using System;

namespace cz.belletix.db.Condition
{
    public class LikeNormalized : SingleParamCondition
    {
        public LikeNormalized(string FieldName, string value)
            : base(FieldName, RemoveDiacritics(value))
        {
        }

        protected override string GetTerm()
        {
            return FieldName + " like @" + ParamName;
        }

        /// <summary>
        /// This overload passes the value on unchanged and does not call RemoveDiacritics.
        /// </summary>
        public LikeNormalized(string FieldName, string ParamName, object value)
            : base(FieldName, ParamName, value)
        {
        }

        public static string RemoveDiacritics(string s)
        {
            // FormD splits an accented letter into its base letter and a combining mark. The mark
            // is not a kept category, so "čaj%" becomes "CAJ%". A null input throws here.
            s = s.Normalize(System.Text.NormalizationForm.FormD);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                System.Globalization.UnicodeCategory category = System.Globalization.CharUnicodeInfo.GetUnicodeCategory(s[i]);
                // Spaces and punctuation other than % and _ are dropped too, so "a-b c" gives
                // "ABC".
                if (category == System.Globalization.UnicodeCategory.UppercaseLetter
                    || category == System.Globalization.UnicodeCategory.LowercaseLetter
                    || category == System.Globalization.UnicodeCategory.DecimalDigitNumber
                    || category == System.Globalization.UnicodeCategory.LetterNumber
                    || s[i] == '%' || s[i] == '_')
                    sb.Append(s[i]);
            }
            return sb.ToString().ToUpper();
        }
    }
}
