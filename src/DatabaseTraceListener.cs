/*
 * A trace listener that writes each traced message as one row in a trace table through DBLib.
 * Write and WriteLine take the same path. WriteLine splits the message as CSV. A line with exactly
 * eight columns also fills the hash, ticks, operation, iduser, time, sql, pc and exception
 * columns. Any other line stores only the listener name and the raw message. On OracleLib the
 * timestamp comes from current_timestamp inside the SQL; other databases get it as a parameter
 * from AddDatabaseTime.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Globalization;

namespace cz.belletix.db
{
    public class DatabaseTraceListener : TraceListener
    {
        /// <summary>
        /// The target database is fixed in the constructor and used for every insert.
        /// </summary>
        DBLib DB;
        public DatabaseTraceListener(DBLib destDatabase, string name)
            : base(name)
        {
            DB = destDatabase;
        }

        /// <summary>
        /// Nothing is buffered. Each Write call becomes its own row, even for part of a line.
        /// </summary>
        public override void Write(string message)
        {
            WriteLine(message);
        }
 
        /// <summary>
        /// Uloží do databáze text zalogovaný pomocí Trace.Write 
        /// </summary>
        public override void WriteLine(string message)
        {
            // The column count from SplitCSV decides which of the two inserts runs.
            string[] cols = SplitCSV(message);
            // With any count other than eight, such as a plain message with no commas (one
            // column), only the name and the message are stored.
            if (cols.Length != 8)
            {
                ParameterCollection parms = new ParameterCollection(DB);
                parms.Add("msg", message);
                parms.Add("name", Name);
                if (DB is OracleLib)
                {
                    DB.ExecuteNonQuery("insert into trace (created,name,message) values (current_timestamp,@name,@msg)", parms);
                }
                else
                {
                    parms.AddDatabaseTime("dt");
                    DB.ExecuteNonQuery("insert into trace (created,name,message) values (@dt,@name,@msg)", parms);
                }
            }
            else
            {
                ParameterCollection parms = new ParameterCollection(DB);
                parms.Add("msg", message);
                parms.Add("name", Name);
                // A leading colon is removed and the rest trimmed, so ": 1234" becomes "1234"
                // before it is parsed.
                if (cols[0].StartsWith(":"))
                {
                    cols[0] = cols[0].Substring(1).Trim();
                }
                parms.AddLong("hash", cols[0]);
                parms.AddLong("ticks", cols[1]);
                parms.AddString("operation", cols[2]);
                parms.AddLong("iduser", cols[3]);
                // The time column is parsed with the invariant culture so "1.5" reads the same on
                // any server locale, and as a float, since WriteTrace writes tiny durations with an
                // exponent ("5E-05"); a malformed value throws here.
                parms.Add("time", decimal.Parse(cols[4], NumberStyles.Float, CultureInfo.InvariantCulture));
                // The sql, pc and exception columns are stored as the plain text that SplitCSV
                // produced.
                parms.Add("sql", cols[5]);
                parms.Add("pc", cols[6]);
                parms.Add("exception", cols[7]);
                if (DB is OracleLib)
                {
                    DB.ExecuteNonQuery(
                        "insert into trace (created,name,message,hash,ticks,operation,iduser,time,sql,pc,exception) " +
                        "values (current_timestamp,@name,@msg,@hash,@ticks,@operation,@iduser,@time,@sql,@pc,@exception)", parms);
                }
                else
                {
                    parms.AddDatabaseTime("dt");
                    DB.ExecuteNonQuery(
                        "insert into trace (created,name, message,hash,ticks,operation,iduser,time,sql,pc,exception) " +
                        "values (@dt,@name,@msg,@hash,@ticks,@operation,@iduser,@time,@sql,@pc,@exception)", parms);
                }
            }
        }

        /// <summary>
        /// Rozdělí text na sloupce. Text může obsahovat textové řetězce v uvozovkách, v takovém případě musí být uvozovky zdvojeny v textu.
        /// </summary>
        /// <param name="line">Text pro rozdělení na sloupečky</param>
        protected static string[] SplitCSV(string line)
        {
            RegexOptions options = RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace | RegexOptions.IgnoreCase;
            // Each match starts at the start of a line or at a comma. It takes either a quoted
            // field, where a doubled quote stays inside, or a run of non-comma characters. So
            // 'a,"b,c",d' gives three fields. With Multiline, ^ also matches after every newline,
            // which adds matches for multi-line messages.
            Regex csvSplit = new Regex("(?:^|,)(\\\"(?:[^\\\"]+|\\\"\\\")*\\\"|[^,]*)", options);
            MatchCollection matches = csvSplit.Matches(line);

            string[] list = new string[matches.Count];
            int idx = 0;
            foreach (Match match in matches)
            {
                // The trims remove the trailing quote, then the leading comma, then the leading
                // quote, then whitespace. Doubled quotes inside a field are kept, so ',"x""y"'
                // becomes 'x""y'.
                list[idx++] = match.Groups[0].Value.Trim('\"').Trim(',').Trim('\"').Trim();
            }
            return list;
        }
    }
}
