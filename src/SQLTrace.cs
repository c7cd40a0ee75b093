/*
 * Records the timing of a run of SQL statements and renders it as HTML. When Enabled, each
 * StartTrace closes the previous entry at the current time and opens a new one. EndTrace closes
 * the last entry and stamps the end of the whole run. The run's start comes from the first
 * StartTrace. While disabled, both calls do nothing, so the entry list and both run dates are left
 * as they were.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace cz.belletix.db
{
    public class SQLTrace
    {
        /// <summary>
        /// One traced statement. Both dates start at DateTime.MinValue and are filled in by
        /// SQLTrace, so ElapsedTime is only meaningful once both are set.
        /// </summary>
        public class SQLInfo
        {
            private DateTime _endDate;
            private ParameterCollection _pc;

            private DateTime _startDate;
            private string _name;
            private string _sql;

            public SQLInfo(string name, string sql, ParameterCollection pc)
            {
                _name = name;
                _sql = sql;
                _pc = pc;
                _startDate = DateTime.MinValue;
                _endDate = DateTime.MinValue;
            }

            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            public string Sql
            {
                get { return _sql; }
                set { _sql = value; }
            }

            public ParameterCollection Parameters
            {
                get { return _pc; }
                set { _pc = value; }
            }

            public DateTime StartDate
            {
                get { return _startDate; }
                set { _startDate = value; }
            }

            public DateTime EndDate
            {
                get { return _endDate; }
                set { _endDate = value; }
            }

            /// <summary>
            /// End minus start. For example, a start of 10:00:00.000 and an end of 10:00:00.250
            /// give 250 ms. While EndDate is still MinValue, the result is negative.
            /// </summary>
            public TimeSpan ElapsedTime
            {
                get
                {
                    try
                    {
                        return EndDate - StartDate;
                    }
                    catch
                    {
                        return TimeSpan.Zero;
                    }
                }
            }
        }

        private List<SQLInfo> _items;
        /// <summary>
        /// The entry still open. The next StartTrace or EndTrace gives it its EndDate.
        /// </summary>
        private SQLInfo _lastItem;

        private DateTime _startDate;
        private DateTime _endDate;

        private bool _enabled;

        /// <summary>
        /// Throws ArgumentNullException when db is null. Tracing starts disabled, so nothing is
        /// recorded until Enabled is set.
        /// </summary>
        public SQLTrace(DBLib db)
        {
            if (db == null)
            {
                throw new ArgumentNullException("db");
            }

            _startDate = DateTime.MinValue;
            _endDate = DateTime.MinValue;

            _items = new List<SQLInfo>();
            _enabled = false;
        }

        public void StartTrace(string name, string sql, ParameterCollection pc)
        {
            if (Enabled)
            {
                DateTime dtNow = DateTime.Now;

                // An entry ends when the next one starts, so its time includes any gap before the
                // next statement.
                if (_lastItem != null)
                {
                    _lastItem.EndDate = dtNow;
                }

                SQLInfo si = new SQLInfo(name, sql, pc);
                si.StartDate = dtNow;
                _items.Add(si);

                _lastItem = si;

                // Only the first traced statement sets the run's start. MinValue marks that the
                // run has not started yet.
                if (_startDate == DateTime.MinValue)
                {
                    _startDate = dtNow;
                }
            }
        }

        public void EndTrace()
        {
            if (Enabled)
            {
                DateTime dtNow = DateTime.Now;

                // _lastItem is not cleared, so a later EndTrace moves the end of the same entry
                // again.
                if (_lastItem != null)
                {
                    _lastItem.EndDate = dtNow;
                }

                _endDate = dtNow;
            }
        }

        /// <summary>
        /// Returns an empty string when nothing was traced. Statement times are shown only to the
        /// minute, and the statement and its parameters' string conversion are HTML encoded.
        /// </summary>
        public String ToHtml()
        {
            string html = string.Empty;

            foreach (SQLInfo si in _items)
            {
                html += string.Format("{0} <b>{1} ({2}ms)</b><br/>", si.StartDate.ToString("HH:mm"), si.Name, si.ElapsedTime.TotalMilliseconds);
                if (!string.IsNullOrEmpty(si.Sql))
                {
                    html += System.Net.WebUtility.HtmlEncode(si.Sql) + "<br/>";
                }

                if (si.Parameters != null)
                {
                    html += System.Net.WebUtility.HtmlEncode(si.Parameters.ToString()) + "<br/>";
                }

                html += "<br/>";
            }

            // The total is added only when at least one entry was written. It spans from the first
            // start to the last EndTrace, so it is negative if EndTrace was never called while
            // enabled.
            if (!string.IsNullOrEmpty(html))
            {
                html += string.Format("Total: <b>{0}ms</b>", ElapsedTime.TotalMilliseconds);
            }

            return html;
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public TimeSpan ElapsedTime
        {
            get
            {
                // elapsed time of whole sequence of SQLs (total SQLs time + time between SQLs)

                try
                {
                    return _endDate - _startDate;
                }
                catch
                {
                    return TimeSpan.Zero;
                }
            }
        }
    }
}
