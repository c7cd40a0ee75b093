using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using log4net;

/// <summary>
/// Package kontejner pro implementaci publiky rozhrani pro obsluhu databaze.
/// </summary>
namespace cz.belletix.db
{
    public class OracleLib : DBLib
    {
        #region Base methods

        /// <summary>
        /// Implementace připojení k DB serveru
        /// </summary>
        /// <param name="connectionString">Connection string k DB serveru</param>
        protected override void InitConnection(String connectionString)
        {
            Connection = new System.Data.OracleClient.OracleConnection(connectionString);
            // The handler runs on every transition, so session tagging is repeated after each
            // reopen, including reopens from the pool.
            Connection.StateChange += Connection_StateChange;
        }

        public void Connection_StateChange(object sender, StateChangeEventArgs e)
        {
            // Only the Closed to Open transition tags the session; other state changes are
            // ignored.
            if (e.OriginalState == ConnectionState.Closed && e.CurrentState == ConnectionState.Open)
            {
                // The user id is sent only when it is positive, so zero or a negative value leaves
                // client info unset.
                if (IDUser > 0)
                {
                    var parColl = new ParameterCollection(this);
                    parColl.AddString("client_info", IDUser);
                    ExecuteProcedureInternal("DBMS_APPLICATION_INFO.SET_CLIENT_INFO", parColl);
                }

                // SET_MODULE is called when at least one of module or action is set; an empty one
                // is passed as DB null by Add(string, string).
                if (!(string.IsNullOrEmpty(ModuleName) && string.IsNullOrEmpty(ActionName)))
                {
                    ParameterCollection parColl = new ParameterCollection(this);
                    parColl.AddString("module_name", ModuleName);
                    parColl.AddString("action_name", ActionName);
                    ExecuteProcedureInternal("DBMS_APPLICATION_INFO.SET_MODULE", parColl);
                }
            }
        }

        /// <summary>
        /// Nastavuje se informace o aktuálním uživateli do DB sessions.
        /// </summary>
        private void ExecuteProcedureInternal(string name, ParameterCollection pc)
        {
            using (var com = CreateCommand())
            {
                PrepareCommand(com);
                com.CommandType = CommandType.StoredProcedure;
                com.CommandText = name;
                if (pc != null)
                {
                    FillCommandParameters(com, pc);
                }
                com.ExecuteNonQuery();
            }
        }

        protected override DbCommand CreateCommand()
        {
            return new System.Data.OracleClient.OracleCommand();
        }

        protected override DbDataAdapter GetDataAdapter(DbCommand command)
        {
            return new System.Data.OracleClient.OracleDataAdapter(command as System.Data.OracleClient.OracleCommand);
        }

        public override DbParameter CreateParameter()
        {
            return new System.Data.OracleClient.OracleParameter();
        }

        /// <exception cref="Oracle.DataAccess.Client.OracleException">Chyba v databázi</exception>
        public override DataTable GetDataTable(string sql, ParameterCollection pc, string orderby, int rowFrom, int rowCount)
        {
            // Rownum is assigned after the inner order by, so the numbering follows the requested
            // sort. The orderby text is inserted into the SQL as it stands.
            string sqlFinal = "select * from (select rownum rn,sortedQ.* from (select * from (" + sql + ") originalQ order by " + orderby + ") sortedQ) "
                            + "where rn between @aRowFrom and @aRowTo order by rn";
            if (pc == null)
            {
                pc = new ParameterCollection(this);
            }
            pc.Add("aRowFrom", rowFrom);
            // Between is inclusive, so rowCount rows end at rowFrom + rowCount - 1.
            pc.Add("aRowTo", rowFrom + rowCount - 1);

            return GetDataTable(sqlFinal, pc);
        }

        /// <summary>
        /// Volá se, až je znám sql řetězec
        /// </summary>
        /// <param name="command">Prováděný dotaz</param>
        /// <param name="pc">Parametry</param>
        public override void FillCommandParameters(DbCommand command, ParameterCollection pc)
        {
            string cmd = command.CommandText;
            // Every '@' outside string literals becomes ':', so that shared SQL can be written with
            // either marker.
            cmd = Regex.Replace(cmd, "'[^']*'|@", m => m.Value == "@" ? ":" : m.Value);

            foreach (DbParameter dp in pc.Parameters)
            {
                if (dp is DBMultiParameter)
                {
                    DBMultiParameter mp = dp as DBMultiParameter;
                    // Only the whole name is replaced, so "id" leaves a longer placeholder such as
                    // ":idx" alone.
                    cmd = Regex.Replace(cmd, ":" + mp.ParameterName + @"\b", mp.GetInString(":"));
                    DbParameter[] parameters = mp.GetParameters();
                    foreach (DbParameter par in parameters)
                    {
                        command.Parameters.Add(par);
                    }
                }
                else
                {
                    command.Parameters.Add(dp);
                }
            }
            command.CommandText = cmd;
        }

        protected override DateTime GetDatabaseTimeInternal()
        {
            return Convert.ToDateTime(this.GetObject("select current_timestamp from dual", null));
        }

        #endregion

        /// <summary>
        /// Provede generování ID pro danou entitu a doménu.
        /// </summary>
        /// <param name="EntityName">Jméno entity</param>
        /// <param name="ObjectName">Jméno domény</param>
        public override long IdGen(string EntityName, string ObjectName)
        {
            ParameterCollection pc = new ParameterCollection(this);
            pc.Add("aEntity", EntityName);
            // An empty domain name is sent as DB null rather than as an empty string.
            if (String.IsNullOrEmpty(ObjectName))
            {
                ObjectName = null;
            }
            pc.Add("aObject", ObjectName);
            // Int64.MinValue makes Add store DB null; the parameter only reserves the slot for the
            // return value.
            DbParameter lngRet = pc.Add("pId", Int64.MinValue);
            lngRet.Direction = ParameterDirection.ReturnValue;
            ExecuteProcedure("id_gen", pc);
            // The id is read from the parameter after the procedure has run.
            return Convert.ToInt64(lngRet.Value);
        }

        /// <summary>
        /// Vrací řetězec potřebný pro dotaz SQL pro aktuální datum. Je závislý na typu databáze.
        /// </summary>
        [Obsolete("Vyzaduje externi funkci, neposkytuje nic, co DBLib nenabizi. Pouzijte radeji parametry.")]
        public override string GetSYSDATE()
        {
            return "sysdate";
        }

        /// <summary>
        /// Vrací řetězec potřebný pro dotaz SQL pro požadované datum a čas.
        /// </summary>
        [Obsolete("Pouzijte radeji parametry.")]
        public override string GetDateStringFormat(DateTime dt)
        {
            return "to_date('" + dt.ToString("dd.MM.yyyy HH:mm:ss") + "', 'dd.mm.yyyy hh24:mi:ss')";
        }

    }
    public class OracleLibSeq : OracleLib
    {
        public string SequenceName { get { return mSequenceName; } }

        string mSequenceName = "global_seq";

        public OracleLibSeq()
            : base()
        {
        }

        public OracleLibSeq(string connectionString, string sequenceName)
            : base()
        {
            this.mSequenceName = sequenceName;
            InitConnection(connectionString);
            // Construction records the current tick count in LastTicks.
            LastTicks = DateTime.Now.Ticks;
        }

        /// <summary>
        /// Provede generování ID pro danou entitu a doménu z hodnot sekvence.
        /// </summary>
        /// <param name="EntityName">Jméno entity</param>
        /// <param name="ObjectName">Jméno domény</param>
        public override long IdGen(string EntityName, string ObjectName)
        {
            // Entity and domain are ignored; every id comes from one sequence named at
            // construction or "global_seq".
            return GetLongResult(string.Format("select {0}.nextval from dual", mSequenceName), null);
        }
    }
    /// <summary>
    /// Implementace pro MS SQL server
    /// </summary>
    public class SQLLib : DBLib
    {
        #region Base methods

        protected override void InitConnection(String connectionString)
        {
            Connection = new System.Data.SqlClient.SqlConnection(connectionString);
        }

        protected override DbCommand CreateCommand()
        {
            return new System.Data.SqlClient.SqlCommand();
        }

        public override DbParameter CreateParameter()
        {
            return new System.Data.SqlClient.SqlParameter();
        }

        public override DataTable GetDataTable(string sql, ParameterCollection pc, string orderby, int rowFrom, int rowCount)
        {
            // row_number is computed over the requested order by; the outer order by rnum returns
            // the rows in that order.
            string sqlFinal = "select * from "
                                + "(select row_number() over (order by " + orderby + ") rnum,innerQ.* from (" + sql + ") innerQ) rows "
                                + "where rnum between @aRowFrom and @aRowTo order by rnum";

            if (pc == null)
            {
                pc = new ParameterCollection(this);
            }
            pc.Add("aRowFrom", rowFrom);
            // Same inclusive bounds as the Oracle variant: rowCount rows end at rowFrom + rowCount - 1.
            pc.Add("aRowTo", rowFrom + rowCount - 1);

            return GetDataTable(sqlFinal, pc);
        }

        protected override DbDataAdapter GetDataAdapter(DbCommand command)
        {
            return new System.Data.SqlClient.SqlDataAdapter(command as System.Data.SqlClient.SqlCommand);
        }

        /// <summary>
        /// Volá se, až je znám sql řetězec
        /// </summary>
        /// <param name="command">Prováděný dotaz</param>
        /// <param name="pc">Parametry</param>
        public override void FillCommandParameters(DbCommand command, ParameterCollection pc)
        {
            string cmd = command.CommandText;
            // Oracle style ':' markers become '@'; a ':' inside a literal, such as in a time
            // string, stays.
            cmd = Regex.Replace(cmd, "'[^']*'|:", m => m.Value == ":" ? "@" : m.Value);

            foreach (DbParameter dp in pc.Parameters)
            {
                if (dp is DBMultiParameter)
                {
                    DBMultiParameter mp = dp as DBMultiParameter;
                    cmd = Regex.Replace(cmd, "@" + mp.ParameterName + @"\b", mp.GetInString("@"));
                    DbParameter[] parameters = mp.GetParameters();
                    foreach (DbParameter par in parameters)
                    {
                        command.Parameters.Add(par);
                    }
                }
                else
                {
                    command.Parameters.Add(dp);
                }
            }
            command.CommandText = cmd;
        }

        protected override DateTime GetDatabaseTimeInternal()
        {
            return Convert.ToDateTime(GetResult("select getdate()", null));
        }

        #endregion

        /// <summary>
        /// Provede generování ID pro danou entitu a doménu.
        /// </summary>
        /// <param name="EntityName">Jméno entity</param>
        /// <param name="ObjectName">Jméno domény</param>
        public override long IdGen(string EntityName, string ObjectName)
        {
            ParameterCollection pc = new ParameterCollection(this);
            pc.Add("aENTITY", EntityName);
            pc.Add("aOBJECT", ObjectName);
            // Passing null makes AddLong store DB null as the placeholder for the return value.
            DbParameter lngRet = pc.AddLong("aRet", null);
            lngRet.Direction = ParameterDirection.ReturnValue;
            ExecuteProcedure("id_gen", pc);
            return Convert.ToInt64(lngRet.Value);
        }

        /// <summary>
        /// Vrací řetězec potřebný pro dotaz SQL pro aktuální datum. Je závislý na typu databáze.
        /// </summary>
        [Obsolete("Vyzaduje externi funkci, neposkytuje nic, co DBLib nenabizi. Pouzijte radeji parametry.")]
        public override string GetSYSDATE()
        {
            return "getdate()";
        }

        /// <summary>
        /// Vrací řetězec potřebný pro dotaz SQL pro požadované datum a čas.
        /// </summary>
        [Obsolete("Pouzijte radeji parametry.")]
        public override string GetDateStringFormat(DateTime dt)
        {
            // Style 102 is used with a yyyy-MM-dd HH:mm:ss literal built from the given value.
            return "convert(datetime,'" + dt.ToString("yyyy-MM-dd HH:mm:ss") + "',102)";
        }
    }

    /// <summary>
    /// Kolekce parametrů pro databázové dotazy
    /// </summary>
    public class ParameterCollection
    {
        #region Serialization constants

        /// <summary>
        /// Kolekce parametrů
        /// </summary>
        private const string CollectionElement = "ParameterCollection";
        /// <summary>
        /// Jeden parametr
        /// </summary>
        private const string ParameterElement = "Param";
        /// <summary>
        /// Násobný parametr
        /// </summary>
        private const string MultipleDirection = "Multiple";
        /// <summary>
        /// Směr parametru (vstupní/výstupní)
        /// </summary>
        private const string DirectionAttribute = "Direction";
        /// <summary>
        /// Jméno parametru
        /// </summary>
        private const string NameAttribute = "Name";
        /// <summary>
        /// Hodnota parametru
        /// </summary>
        private const string ValueElement = "Value";
        /// <summary>
        /// Typ hodnoty parametru
        /// </summary>
        private const string TypeAttribute = "Type";
        /// <summary>
        /// Délka hodnoty parametru
        /// </summary>
        private const string SizeAttribute = "Size";

        #endregion

        /// <summary>
        /// Objekt DBLib
        /// </summary>
        private DBLib DB;

        /// <summary>
        /// Převrací parametry
        /// </summary>
        public System.Collections.IEnumerable Parameters { get { return new PCEnumerable(this); } }

        /// <summary>
        /// Insertion order is kept and is the order used to bind, serialize and clone the
        /// parameters.
        /// </summary>
        private List<DbParameter> mParameters = new List<DbParameter>();

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="DB">Objekt DBLib</param>
        public ParameterCollection(DBLib DB)
        {
            this.DB = DB;
        }

        #region Zakládající metody
        /// <summary>
        /// Volá se kvůli vytvoření parametru, který nahrazuje pole hodnot pro příkaz IN.
        /// Metoda používá jadro DB.
        /// </summary>
        /// <param name="name">Název parametru</param>
        /// <param name="values">Hodnoty parametru</param>
        public DbParameter AddArray(string name, params object[] values)
        {
            // An empty list is replaced by one null element so "IN ()" is never produced; such an
            // IN then matches no row.
            if (values.Length == 0)
            {
                values = new object[1];
            }
            DbParameter ret = new DBMultiParameter(this.DB, name, values);
            this.mParameters.Add(ret);
            return ret;
        }

        /// <param name="name">Název parametru</param>
        /// <param name="values">Hodnoty parametru</param>
        public DbParameter AddArray(string name, params long[] values)
        {
            if (values.Length == 0)
            {
                // An empty list becomes one long.MinValue placeholder, which the generated IN
                // clause is unlikely to match.
                values = new long[1] { long.MinValue };
            }
            DbParameter ret = new DBMultiParameter(this.DB, name, values);
            this.mParameters.Add(ret);
            return ret;
        }

        /// <summary>
        /// Přidání parametru typu integer
        /// </summary>
        /// <param name="name">Jméno parametru</param>
        /// <param name="value">Hodnota parametru</param>
        public DbParameter Add(string name, int value)
        {
            DbParameter parameter = this.DB.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = DbType.Int32;
            parameter.Direction = ParameterDirection.Input;
            // int.MinValue is the marker for "no value" and is stored as DB null; every other int,
            // including zero, is bound as is.
            if (value > Int32.MinValue)
                parameter.Value = value;
            else
                parameter.Value = DBNull.Value;
            this.mParameters.Add(parameter);
            return parameter;
        }

        /// <summary>
        /// Přidání parametru typu long (int64)
        /// </summary>
        /// <param name="name">Jméno parametru</param>
        /// <param name="value">Hodnota parametru</param>
        public DbParameter Add(string name, long value)
        {
            DbParameter parameter = this.DB.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = DbType.Int64;
            parameter.Direction = ParameterDirection.Input;
            // long.MinValue is the marker for DB null, used by AddLong when parsing fails and by
            // the id generators.
            if (value > Int64.MinValue)
                parameter.Value = value;
            else
                parameter.Value = DBNull.Value;
            this.mParameters.Add(parameter);
            return parameter;
        }

        /// <summary>
        /// Přidání parametru typu pole byte (blob)
        /// </summary>
        /// <param name="name">Jméno parametru</param>
        /// <param name="value">Hodnota parametru</param>
        public DbParameter Add(string name, byte[] value)
        {
            DbParameter parameter = this.DB.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = DbType.Binary;
            parameter.Direction = ParameterDirection.Input;
            if (value != null)
                parameter.Value = value;
            else
                parameter.Value = DBNull.Value;
            this.mParameters.Add(parameter);
            return parameter;
        }

        /// <summary>
        /// Přidání parametru typu datum a čas
        /// </summary>
        /// <param name="name">Jméno parametru</param>
        /// <param name="value">Hodnota parametru</param>
        public DbParameter Add(string name, DateTime value)
        {
            DbParameter parameter = this.DB.CreateParameter();
            parameter.ParameterName = name;
            // No direction is set here, so the provider default is used; DateTime.MinValue stands
            // for DB null.
            parameter.DbType = DbType.DateTime;
            if (value > DateTime.MinValue)
                parameter.Value = value;
            else
                parameter.Value = DBNull.Value;
            this.mParameters.Add(parameter);
            return parameter;
        }

        /// <summary>
        /// Přidání parametru typu string (varchar)
        /// </summary>
        /// <param name="name">Jméno parametru</param>
        /// <param name="value">Hodnota parametru</param>
        public DbParameter Add(string name, string value)
        {
            DbParameter parameter = this.DB.CreateParameter();
            parameter.ParameterName = name;
            // Null, empty and a single "\0" are all stored as DB null, so an empty string can
            // never be bound as a value.
            if (!(string.IsNullOrEmpty(value) || value == "\0"))
                parameter.Value = value;
            else
                parameter.Value = DBNull.Value;
            this.mParameters.Add(parameter);
            return parameter;
        }
        public DbParameter Add(string name, char value)
        {
            DbParameter parameter = this.DB.CreateParameter();
            parameter.ParameterName = name;
            // The NUL character becomes DB null; no DbType is set, so the provider infers it from
            // the char.
            if (value != 0)
                parameter.Value = value;
            else
                parameter.Value = DBNull.Value;
            this.mParameters.Add(parameter);
            return parameter;
        }

        /// <summary>
        /// Přidání parametru typu decimal
        /// </summary>
        /// <param name="name">Jméno parametru</param>
        /// <param name="value">Hodnota parametru</param>
        public DbParameter Add(string name, decimal value)
        {
            DbParameter parameter = this.DB.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = DbType.Decimal;
            // Decimal.MinValue stands for DB null.
            if (value > Decimal.MinValue)
                parameter.Value = value;
            else
                parameter.Value = DBNull.Value;
            this.mParameters.Add(parameter);
            return parameter;
        }

        /// <summary>
        /// Přidání parametru typu double
        /// </summary>
        /// <param name="name">Jméno parametru</param>
        /// <param name="value">Hodnota parametru</param>
        public DbParameter Add(string name, double value)
        {
            DbParameter parameter = this.DB.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = DbType.Double;
            // Double.MinValue stands for DB null; NaN is not greater than it and is therefore
            // stored as DB null too.
            if (value > Double.MinValue)
                parameter.Value = value;
            else
                parameter.Value = DBNull.Value;
            this.mParameters.Add(parameter);
            return parameter;
        }

        /// <summary>
        /// Přidání parametru automatickým určením typu podle typu objektu
        /// </summary>
        /// <param name="name">Jméno parametru</param>
        /// <param name="value">Hodnota parametru</param>
        public DbParameter Add(string name, object value)
        {
            // Both null and DBNull give an untyped DB null parameter because there is no runtime
            // type to dispatch on.
            if (value == null || value == DBNull.Value)
            {
                DbParameter parameter = this.DB.CreateParameter();
                parameter.ParameterName = name;
                parameter.Value = DBNull.Value;
                this.mParameters.Add(parameter);
                return parameter;
            }
            else
            {
                return Add(name, value, value.GetType());
            }
        }

        /// <summary>
        /// Metoda se zadaným typem nezávislá na natvrdo naimplementovaném objektu db provideru.
        /// </summary>
        /// <param name="name">Název parametru</param>
        /// <param name="value">Hodnota</param>
        /// <param name="valType">Datový typ</param>
        public DbParameter Add(string name, object value, Type valType)
        {
            if (valType == typeof(int))
            {
                return AddInt(name, value);
            }
            else if (valType == typeof(long))
            {
                return AddLong(name, value);
            }
            else if (valType == typeof(decimal))
            {
                return AddDecimal(name, value);
            }
            else if (valType == typeof(double))
            {
                return AddDouble(name, value);
            }
            else if (valType == typeof(DateTime))
            {
                return this.AddDateTime(name, value);
            }
            else if (valType == typeof(string))
            {
                return this.AddString(name, value);
            }
            else if (valType == typeof(char))
            {
                // A char is bound as a one-character string, so the char overload with its NUL
                // check is not used here.
                return this.AddString(name, value.ToString());
            }
            else if (valType == typeof(byte[]))
            {
                // A DBNull value of a binary column becomes a null array, stored as DB null.
                return this.Add(name, value as byte[]);
            }
            else
            {
                // Any type not listed, such as bool, Guid or short, throws here.
                throw new Exception("Neznámý typ: " + valType.ToString());
            }
        }

        /// <summary>
        /// Metoda s pokusem o konverzi
        /// </summary>
        /// <param name="name">Název parametru</param>
        /// <param name="value">Hodnota</param>
        public DbParameter AddInt(string name, object value)
        {
            int val;
            // The value is round-tripped through ToString, so for example the string "42" is
            // accepted; anything unparsable becomes DB null rather than failing.
            if (value == null || !int.TryParse(value.ToString(), out val))
            {
                return Add(name, int.MinValue);
            }
            else
            {
                return Add(name, Convert.ToInt32(value));
            }
        }

        /// <summary>
        /// Metoda s pokusem o konverzi
        /// </summary>
        /// <param name="name">Název parametru</param>
        /// <param name="value">Hodnota</param>
        public DbParameter AddLong(string name, object value)
        {
            long val;
            if (value == null || !long.TryParse(value.ToString(), out val))
            {
                return Add(name, long.MinValue);
            }
            else
            {
                return Add(name, Convert.ToInt64(value));
            }
        }

        public DbParameter AddString(string name, object value)
        {
            if (value == null)
            {
                // A null becomes "", which Add(string, string) then stores as DB null.
                return Add(name, "");
            }
            else
            {
                return Add(name, value.ToString());
            }
        }

        /// <summary>
        /// Metoda s pokusem o konverzi
        /// </summary>
        /// <param name="name">Název parametru</param>
        /// <param name="value">Hodnota</param>
        public DbParameter AddDouble(string name, object value)
        {
            double val;
            if (value == null || !double.TryParse(value.ToString(), out val))
            {
                return Add(name, Double.MinValue);
            }
            else
            {
                return Add(name, Convert.ToDouble(value));
            }
        }

        /// <summary>
        /// Metoda s pokusem o konverzi
        /// </summary>
        /// <param name="name">Název parametru</param>
        /// <param name="value">Hodnota</param>
        public DbParameter AddDecimal(string name, object value)
        {
            decimal val;
            if (value == null || !decimal.TryParse(value.ToString(), out val))
            {
                return Add(name, Decimal.MinValue);
            }
            else
            {
                return Add(name, Convert.ToDecimal(value));
            }
        }

        /// <summary>
        /// Metoda s pokusem o konverzi
        /// </summary>
        /// <param name="name">Název parametru</param>
        /// <param name="value">Hodnota</param>
        public DbParameter AddDateTime(string name, object value)
        {
            DateTime val;
            // Parsing through ToString uses the current culture, so the accepted text formats
            // depend on the thread culture.
            if (value == null || !DateTime.TryParse(value.ToString(), out val))
            {
                return Add(name, DateTime.MinValue);
            }
            else
            {
                return Add(name, Convert.ToDateTime(value));
            }
        }

        /// <summary>
        /// Přidání již vytvořeného parametru.
        /// </summary>
        /// <param name="par">Parametr</param>
        public DbParameter AddParameter(DbParameter par)
        {
            this.mParameters.Add(par);
            return par;
        }
        /// <summary>
        /// Přidání parametru s aktuálním časem databáze.
        /// </summary>
        /// <param name="name">Jméno parametru</param>
        public DbParameter AddDatabaseTime(string name)
        {
            return Add(name, DB.GetDatabaseTime());
        }

        /// <summary>
        /// Přidání parametru pro kód jazyka aplikace.
        /// </summary>
        /// <param name="name">Jméno parametru</param>
        public DbParameter AddLanguageCode(string name)
        {
            return Add(name, DB.LanguageCode);
        }
        #endregion

        #region Internal utility methods

        /// <summary>
        /// Převod kolekce parametrů do stringu
        /// </summary>
        public override string ToString()
        {
            StringBuilder dbp = new StringBuilder();

            string sep = "";
            foreach (DbParameter par in this.mParameters)
            {
                // One line per parameter in the form name|DbType|value; values use the same text
                // as serialization.
                dbp.Append(sep + par.ParameterName);
                dbp.Append("|" + par.DbType + "|");
                sep = "\r\n";
                string type, serialized;
                this.SerializeValue(par.Value, out type, out serialized);
                dbp.Append(serialized);
            }

            return dbp.ToString();
        }

        /// <summary>
        /// Vytvoření kolekce parametrů z databázového řádku, kopíruje sloupce pojmenované stejně jako parametry.
        /// </summary>
        /// <param name="DB">Objekt DBLib, používá se kvůli tvorbě parametrů</param>
        /// <param name="values">Hodnoty sloupců</param>
        /// <param name="IdColumn">Identifikátor sloupce ID (nekopíruje se)</param>
        /// <returns>Kolekci parametrů</returns>
        public static ParameterCollection CreateFromDataTable(DBLib DB, DataRow values, string IdColumn)
        {
            var parameters = new ParameterCollection(DB);
            foreach (DataColumn dc in values.Table.Columns)
            {
                // The id column is matched without regard to case and left out, so the result can
                // be used for insert or update without the key.
                if (dc.ColumnName.ToLower() == IdColumn.ToLower())
                    continue;
                // Columns are typed by their DataType; a column of a type not handled by Add(name,
                // value, type) throws.
                parameters.Add(dc.ColumnName, values[dc], dc.DataType);
            }
            return parameters;
        }

        /// <summary>
        /// Převod kolekce parametrů do pole
        /// </summary>
        /// <returns>Pole parametrů</returns>
        internal DbParameter[] ToArray()
        {
            return this.mParameters.ToArray();
        }
        /// <summary>
        /// Vrací kopii kolekce parametrů kvůli použití někde jinde.
        /// </summary>
        public ParameterCollection Clone()
        {
            var ret = new ParameterCollection(this.DB);
            foreach (DbParameter par in this.mParameters)
            {
                if (par is DBMultiParameter)
                {
                    // Multi parameters are rebuilt from their values; an empty list cannot occur
                    // here because AddArray always stores at least one element.
                    ret.AddArray(par.ParameterName, ((DBMultiParameter)par).Values);
                }
                else
                {
                    // Other parameters are rebuilt from their value alone, so direction, size and
                    // explicit DbType are not carried over.
                    ret.Add(par.ParameterName, par.Value);
                }
            }
            return ret;
        }
        #endregion

        #region Serialization

        /// <summary>
        /// Seriazlizuje datovou strukturu.
        /// </summary>
        public string GetSerialized()
        {
            StringBuilder sb = new StringBuilder();
            System.Xml.XmlWriter wr = System.Xml.XmlWriter.Create(sb);
            wr.WriteStartDocument();
            wr.WriteStartElement(CollectionElement);

            foreach (DbParameter dp in Parameters)
            {
                wr.WriteStartElement(ParameterElement);
                wr.WriteAttributeString(NameAttribute, dp.ParameterName);
                // For a multi parameter, Size is the value count; on reading it back this
                // attribute is ignored for multi parameters.
                wr.WriteAttributeString(SizeAttribute, dp.Size.ToString());
                if (dp is DBMultiParameter)
                {
                    DBMultiParameter mdp = (DBMultiParameter)dp;

                    // The Direction attribute doubles as the marker "Multiple" that
                    // FillFromSerialized uses to tell multi parameters apart.
                    wr.WriteAttributeString(DirectionAttribute, MultipleDirection);
                    foreach (object val in mdp.Values)
                    {
                        SerializeValue(val, out string type, out string serialized);
                        wr.WriteStartElement(ValueElement);
                        wr.WriteAttributeString(TypeAttribute, type);
                        wr.WriteString(serialized);
                        wr.WriteEndElement(); // Value
                    }
                }
                else
                {
                    SerializeValue(dp.Value, out string type, out string serialized);
                    wr.WriteAttributeString(DirectionAttribute, dp.Direction.ToString());
                    wr.WriteStartElement(ValueElement);
                    wr.WriteAttributeString(TypeAttribute, type);
                    wr.WriteString(serialized);
                    wr.WriteEndElement(); // Value
                }
                wr.WriteEndElement(); // Parameter
            }
            wr.WriteEndElement(); // ParameterCollection
            wr.WriteEndDocument();
            wr.Flush();
            wr.Close();

            return sb.ToString();
        }

        /// <summary>
        /// Serializuje jednotlivé hodnoty parametrů.
        /// </summary>
        /// <param name="val">Hodnota</param>
        /// <param name="type">Typ</param>
        /// <param name="serialized">Serializovaná hodnota</param>
        private void SerializeValue(object val, out string type, out string serialized)
        {
            if (val == null || val is System.DBNull)
            {
                type = "null";
                serialized = "";
            }
            else if (val is byte[])
            {
                type = "byte[]";
                serialized = Convert.ToBase64String((byte[])val);
            }
            else if (val is DateTime)
            {
                type = "DateTime";
                // Dates are written with their kind, so a local time comes back local and unshifted.
                serialized = System.Xml.XmlConvert.ToString((DateTime)val, System.Xml.XmlDateTimeSerializationMode.RoundtripKind);
            }
            else if (val is long)
            {
                type = "long";
                serialized = System.Xml.XmlConvert.ToString((long)val);
            }
            else if (val is int)
            {
                type = "int";
                serialized = System.Xml.XmlConvert.ToString((int)val);
            }
            else if (val is double)
            {
                type = "double";
                serialized = System.Xml.XmlConvert.ToString((double)val);
            }
            else if (val is Decimal)
            {
                type = "Decimal";
                serialized = System.Xml.XmlConvert.ToString((decimal)val);
            }
            else if (val is string)
            {
                type = "string";
                serialized = (string)val;
            }
            else
            {
                // Only the types listed here survive a round trip; for example a char value stored
                // by Add(string, char) throws.
                throw new Exception("Unknown type! " + val.GetType().ToString());
            }

        }

        /// <summary>
        /// Naplnění kolekce parametrů do paměti ze serializovaného xml dokumentu.
        /// </summary>
        /// <param name="xmlString">Serializovaný xml dokument</param>
        public void FillFromSerialized(string xmlString)
        {
            // Existing parameters are dropped first, so a failed load leaves the collection partly
            // filled.
            this.mParameters.Clear();

            System.Xml.XmlDocument xdoc = new System.Xml.XmlDocument();
            // With no resolver, external entities and DTDs referenced by the input are not
            // fetched.
            xdoc.XmlResolver = null;
            xdoc.LoadXml(xmlString);
            foreach (System.Xml.XmlNode node in xdoc.DocumentElement.ChildNodes)
            {
                if (node.Attributes[DirectionAttribute].Value == MultipleDirection)
                {
                    List<object> vals = new List<object>();
                    foreach (System.Xml.XmlNode valNode in node.ChildNodes)
                    {
                        vals.Add(DeserializeValue(valNode.Attributes[TypeAttribute].Value, valNode.InnerText));
                    }

                    var par = new DBMultiParameter(DB, node.Attributes[NameAttribute].Value,
                                            vals.ToArray()
                                            );
                    this.mParameters.Add(par);
                }
                else
                {
                    DbParameter par = this.DB.CreateParameter();
                    par.Direction = (ParameterDirection)Enum.Parse(typeof(ParameterDirection), node.Attributes[DirectionAttribute].Value);
                    par.ParameterName = node.Attributes[NameAttribute].Value;
                    // A single-value parameter is expected to have exactly one Value child; a
                    // missing child throws.
                    System.Xml.XmlNode valnode = node.ChildNodes[0];
                    par.Value = DeserializeValue(valnode.Attributes[TypeAttribute].Value, valnode.InnerText);
                    par.Size = int.Parse(node.Attributes[SizeAttribute].Value);
                    this.mParameters.Add(par);
                }
            }
        }

        /// <summary>
        /// Restauruje serializované hodnoty.
        /// </summary>
        /// <param name="type">Typ</param>
        /// <param name="val">Serializovaná hodnota</param>
        /// <returns>Deserializovaný objektu</returns>
        private object DeserializeValue(string type, string val)
        {
            // The type tags must match the ones written by SerializeValue exactly, including case
            // such as "Decimal".
            switch (type)
            {
                case "null":
                    return System.DBNull.Value;
                case "byte[]":
                    return Convert.FromBase64String(val);
                case "DateTime":
                    return System.Xml.XmlConvert.ToDateTime(val, System.Xml.XmlDateTimeSerializationMode.RoundtripKind);
                case "long":
                    return System.Xml.XmlConvert.ToInt64(val);
                case "int":
                    return System.Xml.XmlConvert.ToInt32(val);
                case "double":
                    return System.Xml.XmlConvert.ToDouble(val);
                case "Decimal":
                    return System.Xml.XmlConvert.ToDecimal(val);
                case "string":
                    return val;
                default:
                    throw new Exception("Unknown type! " + type);
            }
        }

        /// <summary>
        /// Další blokový kód nutný pro použití metod serializace.
        /// </summary>
        private class PCEnumerable : System.Collections.IEnumerable
        {
            private ParameterCollection pc;
            /// <summary>
            /// Pro vnitřní použití
            /// </summary>
            internal PCEnumerable(ParameterCollection pc)
            {
                this.pc = pc;
            }

            /// <summary>
            /// Pro vnitřní použití
            /// </summary>
            public System.Collections.IEnumerator GetEnumerator()
            {
                return pc.mParameters.GetEnumerator();
            }
        }
        #endregion
    }
}
