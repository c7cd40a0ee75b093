using cz.belletix.db.Mapping;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Web;
using System.Globalization;
using System.Text;

// Obecne pristupova knihovna do relacinich databazi pomoci .net frameworku.

namespace cz.belletix.db
{
	/// <summary>
	/// Obecna knihovna pro inicializaci databaze
	/// </summary>
	public abstract class DBLib : IDisposable
	{
		/// <summary>
		/// Jedinecny identifikator instance
		/// </summary>
		public string InstanceId { get; private set; }

		/// <summary>
		/// One logger shared by name with every DBLib subclass.
		/// </summary>
		private readonly ILog log = LogManager.GetLogger( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );

		#region Journal events
		/// <summary>
		/// V případě použití journal volat pro každý běžný příkaz
		/// </summary>
		public enum JournalEventType
		{
			BeginTransaction,
			Commit,
			Rollback,
			ExecuteNonQuery,
			ExecuteProcedure
		}
		/// <param name="journalType">typ akce</param>
		/// <param name="sql">sql příkaz, pro transakce prázdné</param>
		/// <param name="pc">parametry, pro transakce musí být NULL</param>
		public delegate void JournalEventHandler( DBLib sender, JournalEventType journalType, string sql, ParameterCollection pc );

		/// <summary>
		/// Událost voláná v případě použití externího journalu
		/// </summary>
		public event JournalEventHandler OnJournalEvent;

		protected virtual void CallOnJournalEvent( JournalEventType journalType, string sql, ParameterCollection pc )
		{
			// No handler means no journal; transaction events pass an empty sql and null
			// parameters.
			if ( OnJournalEvent != null )
				OnJournalEvent( this, journalType, sql, pc );
		}
		#endregion

		/// <summary>
		/// timeout v sekundach pro prikaz
		/// </summary>
		public virtual int CommandTimeout { get; set; }

		public long IDUser { get; set; }
		public virtual string LanguageCode { get; set; }
		public string ModuleName { get; set; }
		public string ActionName { get; set; }
		public object Context { get; set; }

		/// <summary>
		/// Povolit trasovani SQL prikazu.
		/// Nepotrebujeme-li stopu SQL, pak trasovani nastavime na false.
		/// </summary>
		public virtual bool IsTrace { get; set; }
		/// <summary>
		/// Povolit trasovani SQL prikazu.
		/// Nepotrebujeme-li stopu SQL, pak trasovani nastavime na false.
		/// </summary>
		public bool IsSqlTrace
		{
			get { return SqlTrace.Enabled; }
			set { SqlTrace.Enabled = value; }
		}

		/// <summary>
		/// Umožňuje číst data trasování SQL prikazu z databáze.
		/// </summary>
		public SQLTrace SqlTrace
		{
			// The tracer is created lazily on first use and then kept for this instance.
			get { return mSqlTrace ?? ( mSqlTrace = new SQLTrace( this ) ); }
		}
		/// <summary>
		/// SQL trasa
		/// </summary>
		private SQLTrace mSqlTrace;

		/// <summary>
		/// Ma otevrenou transakci?
		/// </summary>
		protected bool TransactionOpen;
		/// <summary>
		/// Ma otevrenou transakci?
		/// </summary>
		public virtual bool IsTransactionOpen { get { return TransactionOpen; } }

		/// <summary>
		/// cas vytvoreni instance (ticks)
		/// </summary>
		protected long LastTicks;

		/// <summary>
		/// Parametr initCommand bude poslany databazi po otevreni spojeni.
		/// </summary>
		private string InitCommand = "";

		protected DBLib() {
			// A new GUID per instance tells instances apart in logs.
			InstanceId = Guid.NewGuid().ToString();
		}

		/// <summary>
		/// </summary>
		/// <param name="provider">MSSQL, ORACLE</param>
		/// <param name="initCommand">prazdne nebo prikaz pro databazi dany pri inicializaci spojeni</param>
		/// <param name="connString">connection string</param>
		/// <returns>instance DBLib</returns>
		public static DBLib CreateDBLib( string provider, string initCommand, string connString )
		{
			DBLib ret;
			switch( provider.ToUpper() ) {
				case "MSSQL":
					ret = new SQLLib();
					break;

				case "ORACLE":
					ret = new OracleLib();
					break;

				case "ORACLESEQ":
					ret = new OracleLibSeq();
					break;

				default:
					// Any other provider is given as "assembly file, type name"; the file is
					// looked up in the application's private path or base directory.
					string[] s = provider.Split( ',' );
					if( s.Length == 2 ) {
						try {
							AppDomain currentDomain = AppDomain.CurrentDomain;
							string providerAssemblyFullName = System.IO.Path.Combine( currentDomain.RelativeSearchPath ?? currentDomain.BaseDirectory, s[0].Trim() );
							System.Reflection.Assembly providerAssemblyHandle = System.Reflection.Assembly.LoadFile( providerAssemblyFullName );
							var dboInstance = providerAssemblyHandle.CreateInstance( s[1].Trim() );
							if( dboInstance == null )
								throw new Exception( "Failed to create instance!" );
							ret = (DBLib)dboInstance;
							break;
						} catch( Exception e ) {
							// The connection string is included in this message.
							throw new Exception( string.Format( "Failed to create instance of DB provider \"{0}\"{1} Exception: {2}", provider, connString, e ) );
						}
					} else
						throw new Exception( "Unknown DB provider \"" + provider.ToUpper() + "\"" + connString );
			}

			// InitCommand is set after InitConnection, so it applies from the first
			// OpenConnection, which happens later.
			ret.InitConnection( connString );
			ret.InitCommand = initCommand;
			ret.LastTicks = DateTime.Now.Ticks;
			return ret;

		}

		/// <summary>
		/// Zahájení transakce
		/// </summary>
		/// <returns>Vrátí true pokud byla transakce nově otevřena, false pokud již otevřena byla</returns>
		public virtual bool BeginTransaction()
		{
			// A connection that is not open cannot carry a transaction, so the flag is reset after
			// reopening even if it was left true.
			if( Connection.State != ConnectionState.Open ) {
				OpenConnection();
				TransactionOpen = false;
			}
			if( !TransactionOpen ) {
				// The cached database time is cleared so GetDatabaseTime reads a fresh value once
				// inside the new transaction.
				TransactionTime = DateTime.MinValue;
				CallOnJournalEvent( JournalEventType.BeginTransaction, "", null );
				Transaction = Connection.BeginTransaction();
				WriteTrace( DateTime.Now, "BeginTransaction", "", null );
				// Returns true only for the caller that opened the transaction; that caller alone
				// commits it, so nested calls join the outer transaction.
				return TransactionOpen = true;
			}
			return false;
		}
		/// <summary>
		/// Zruší aktuálně otevřenou transakci
		/// </summary>
		public virtual void RollbackTransaction()
		{
			if( !TransactionOpen )
				return;
			try {
				DateTime timeStart = DateTime.Now;
				TransactionTime = DateTime.MinValue;
				// The flag is cleared and the connection closed even when Rollback throws, as when the
				// server has already ended the transaction; the error is then rethrown.
				Transaction.Rollback();

				CallOnJournalEvent( JournalEventType.Rollback, "", null );
				WriteTrace( timeStart, "RollbackTransaction", "", null );
			} catch( Exception ex ) {
				log.ErrorFormat( "RollbackTransaction failed: {0}", ex );
				throw;
			} finally {
				TransactionOpen = false;
				CloseConnection();
			}

		}
		/// <summary>
		/// Zruší aktuálně otevřenou transakci, pri chybe chybu pouze zaloguje
		/// </summary>
		public virtual void TryRollbackTransaction()
		{
			try {
				this.RollbackTransaction();
			} catch( Exception ex ) {
				log.ErrorFormat( "TryRollbackTransaction failed: {0}", ex );
			}
		}
		/// <summary>
		/// Commitne akvuálně otevřenou transakci
		/// </summary>
		public virtual void CommitTransaction()
		{
			if( !TransactionOpen )
				return;
			try {
				// The commit journal event is raised before the actual commit, so a listener sees
				// it even when the commit then fails.
				CallOnJournalEvent( JournalEventType.Commit, "", null );

				DateTime timeStart = DateTime.Now;
				TransactionTime = DateTime.MinValue;
				Transaction.Commit();
				// The flag is cleared before tracing and closing, so a failure in those steps does
				// not leave a committed transaction marked open.
				TransactionOpen = false;

				WriteTrace( timeStart, "CommitTransaction", "", null );
				CloseConnection();
			} catch( Exception ex ) {
				log.ErrorFormat( "CommitTransaction failed: {0}", ex );
				throw;
			}
		}
		/// <summary>
		/// Vrati DataTable se selectem specifikovanym stringem v SQL formatu. Parametry pouzije pokud nejsou null.
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="pc"></param>
		/// <returns></returns>
		public virtual DataTable GetDataTable( string sql, ParameterCollection pc )
		{
			return GetDataTable( "GetDataTable", sql, pc );
		}
		public virtual void FillDataTable( DataTable dtRet, string sql, ParameterCollection pc )
		{
			var timeStart = DateTime.Now;
			try {
				dtRet.Rows.Clear();
				DbCommand cmd = CreateCommand();
				OpenConnection();
				PrepareCommand( cmd );
				cmd.CommandText = sql;
				if( pc != null ) {
					FillCommandParameters( cmd, pc );
				}
				SqlTrace.StartTrace( dtRet.TableName, sql, pc );
				DbDataAdapter da = GetDataAdapter( cmd );
				da.Fill( dtRet );
				SqlTrace.EndTrace();
				WriteTrace( timeStart, dtRet.TableName, sql, pc );
			} catch( Exception ex ) {
				// Any read error rolls back the whole open transaction, including one started by
				// the caller, and then the connection closes in finally.
				this.TryRollbackTransaction();
				log.Error( string.Format( "ERROR DBLib.FillDataTable: {0}\n{1}\n{2}", ex.Message, sql, ( pc != null ? pc.ToString() : "" ) ), ex );
				WriteTrace( timeStart, "ERROR - " + dtRet.TableName, sql, pc, ex );
				throw new DBLibException( sql, pc, ex );
			} finally {
				// Outside a transaction every call opens and closes its own connection; inside one
				// the connection stays open until commit or rollback.
				if( !IsTransactionOpen ) {
					CloseConnection();
				}
			}
		}


		/// <summary>
		/// Vrati DataTable se selectem specifikovanym stringem, parametry pouzije pokud nejsou null.
		/// </summary>
		/// <param name="name">Jmeno datove tabulky</param>
		/// <param name="sql">SQL prikaz</param>
		/// <param name="pc">Parametry SQL</param>
		/// <returns></returns>
		public virtual DataTable GetDataTable( string name, string sql, ParameterCollection pc )
		{
			DataTable dtRet = new DataTable( name );
			FillDataTable( dtRet, sql, pc );
			return dtRet;
		}

		/// <summary>
		/// Vrati DataTable se strankovanym vysledkem selectu serazenym podle orderby.
		/// </summary>
		/// <param name="sql">SQL prikaz</param>
		/// <param name="pc">Parametry SQL</param>
		/// <param name="orderby">razeni</param>
		/// <param name="rowFrom">prvni radek</param>
		/// <param name="rowCount">pocet radku</param>
		/// <returns></returns>
		public abstract DataTable GetDataTable( string sql, ParameterCollection pc, string orderby, int rowFrom, int rowCount );

		#region hierarchie
		/// <summary>
		/// Startuje od urovne root a rekurzivne nacita potomky podle childSql, rodice jsou predani v parametru @par_roots (jako pole cisel).
		/// Cely result bude mit navic sloupec level, ktery bude udavat uroven od roots.
		/// </summary>
		/// <param name="rootSql"></param>
		/// <param name="rootPc"></param>
		/// <param name="childSql"></param>
		/// <param name="childPc"></param>
		/// <param name="parentToChildColumn"></param>
		/// <param name="childToParentColumn"></param>
		/// <returns></returns>
		public virtual DataTable GetHierarchy( string rootSql, ParameterCollection rootPc, string childSql, ParameterCollection childPc, string parentToChildColumn, string childToParentColumn )
		{
			string rootQuery = "select @par_level \"level\",hiera.* from (" + rootSql + ") hiera ";
			// This adds par_level to the caller's collection, so calling this method twice with
			// the same rootPc adds the parameter twice.
			rootPc.Add( "par_level", 1 );
			string childQuery = "select @par_level \"level\",child.* from (" + childSql + ") child where " + childToParentColumn + " in (@par_roots) ";
			return GetHierarchyInt( rootQuery, rootPc, childQuery, childPc, parentToChildColumn, childToParentColumn );
		}
		/// <summary>
		/// Dostane ciselny ID array
		/// </summary>
		/// <param name="dt"></param>
		/// <param name="column"></param>
		/// <returns></returns>
		public static long[] GetArray( DataTable dt, string column )
		{
			long[] ret = new long[ dt.Rows.Count ];
			for( int i = 0; i < ret.Length; i++ ) {
				ret[ i ] = Convert.ToInt64( dt.Rows[ i ][ column ] );
			}
			return ret;
		}
		/// <summary>
		/// Hlavni funkce pro volani rekurze v hierarchii
		/// </summary>
		/// <param name="rootSql"></param>
		/// <param name="rootPc"></param>
		/// <param name="childSql"></param>
		/// <param name="childPc"></param>
		/// <param name="parentToChildColumn"></param>
		/// <param name="childToParentColumn"></param>
		/// <returns></returns>
		private DataTable GetHierarchyInt( string rootSql, ParameterCollection rootPc, string childSql, ParameterCollection childPc, string parentToChildColumn, string childToParentColumn )
		{
			// vysledek operace
			DataTable result = this.GetDataTable( rootSql, rootPc );
			// dalsi iterace hierarchie, do childs nacitame podrizene, ktere budeme do result vkladat
			DataTable childs = result;
			// The root query already used level 1, so children start at 2; each pass raises the
			// level and stops when a pass returns no rows. A cycle in the parent links keeps this
			// loop running, because nothing records visited ids.
			int depth = 2;
			do {
				// Ids are read with Convert.ToInt64, so parentToChildColumn must be numeric and
				// non-null in every row of the previous level.
				long[] parents = GetArray( childs, parentToChildColumn );
				// The child parameters are cloned on every pass because par_level and par_roots
				// are added anew each time; adding them to childPc itself would duplicate them on
				// the second pass.
				ParameterCollection pc = childPc.Clone();
				// aktualni uroven rekurze do parametru pro porovnavani v query
				pc.Add( "par_level", depth );
				// parenty pro ktery hledame podrizene
				pc.AddArray( "par_roots", parents );
				childs = this.GetDataTable( childSql, pc );
				depth++;
				// data child vkladame do result
				for( int i = childs.Rows.Count - 1; i >= 0; i-- ) {
					DataRow child = childs.Rows[ i ];
					// hledame index do ktereho vlozime child
					for( int e = 0; e < result.Rows.Count; e++ ) {
						// Equals compares boxed values, so the two columns must come back as the
						// same CLR type (a long against a decimal is never equal); a child with no
						// matching parent is dropped silently.
						if( child[ childToParentColumn ].Equals( result.Rows[ e ][ parentToChildColumn ] ) ) {
							// nalezneme parent objektu child a pridavame child hned za nej
							DataRow row = result.NewRow();
							row.ItemArray = child.ItemArray.Clone() as object[];
							result.Rows.InsertAt( row, e + 1 );
							break;
						}
					}
				}
				// prijmeme zmeny ve vysledku
				result.AcceptChanges();
			} while( childs.Rows.Count > 0 );
			return result;
		}

		/// <summary>
		/// Hierarchie z jednoho dotazu podle vazby parent/child.
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="pc"></param>
		/// <param name="nodeOrderBy">razeni uzlu</param>
		/// <param name="parentToChildColumn"></param>
		/// <param name="childToParentColumn"></param>
		/// <param name="startsWith">hodnota korene; null = bez omezeni, DBNull = radky bez rodice</param>
		/// <returns></returns>
		public virtual DataTable GetHierarchy( string sql, ParameterCollection pc, string nodeOrderBy, string parentToChildColumn, string childToParentColumn, object startsWith )
		{
			string startsWithQuery = "";
			ParameterCollection pcStartWith = new ParameterCollection( this );
			if( startsWith != null ) {
				if( startsWith != DBNull.Value ) {
					// Oracle needs a FROM clause for a bare select, hence dual; OracleLibSeq also
					// passes this test if it derives from OracleLib.
					if( this is OracleLib ) {
						startsWithQuery = "select @par_startsWith from dual";
					} else {
						startsWithQuery = "select @par_startsWith";
					}
					pcStartWith.Add( "par_startsWith", startsWith );
				} else {
					startsWithQuery = "NULL";
				}
			}
			return GetHierarchy( sql, pc, nodeOrderBy, parentToChildColumn, childToParentColumn, startsWithQuery, pcStartWith );
		}
		/// <summary>
		/// Hierarchie z jednoho dotazu podle vazby parent/child.
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="pc"></param>
		/// <param name="nodeOrderBy">razeni uzlu</param>
		/// <param name="parentToChildColumn"></param>
		/// <param name="childToParentColumn"></param>
		/// <param name="startsWithQuery">query vracejici hodnoty sloupce "parentToChildColumn" korenu, muze obsahovat parametry, "NULL" pro childToParentColumn is null</param>
		/// <returns></returns>
		public virtual DataTable GetHierarchy( string sql, ParameterCollection pc, string nodeOrderBy, string parentToChildColumn, string childToParentColumn, string startsWithQuery, ParameterCollection pcStartWith )
		{
			if( pc == null ) {
				pc = new ParameterCollection( this );
			}

			string whereFilter = "";
			ParameterCollection pcAll = pc.Clone();
			if( !string.IsNullOrEmpty( startsWithQuery ) ) {
				// The literal "NULL" is a marker meaning roots are rows whose parent column is
				// null; any other text is used as a subquery returning root ids.
				if( startsWithQuery == "NULL" ) {
					whereFilter = "where " + childToParentColumn + " is null ";
				} else {
					whereFilter = "where " + parentToChildColumn + " in (" + startsWithQuery + ")";
					// The start parameters are cloned before being added, because a DbParameter
					// belongs to one parameter collection at a time and the same collection may be
					// reused.
					foreach( DbParameter p in pcStartWith.Clone().Parameters ) {
						pcAll.AddParameter( p );
					}
				}
			}
			// Only the root collection gets par_level 1; the child collection gets its own level
			// inside GetHierarchyInt.
			pcAll.Add( "par_level", 1 );

			string rootQuery = "select @par_level \"level\",hiera.* from (" + sql + ") hiera " + whereFilter + " " + nodeOrderBy;
			string childQuery = "select @par_level \"level\",hiera.* from (" + sql + ") hiera where " + childToParentColumn + " in (@par_roots) " + nodeOrderBy;
			return GetHierarchyInt( rootQuery, pcAll, childQuery, pc, parentToChildColumn, childToParentColumn );
		}
		#endregion



		/// <summary>
		/// Vrati objekt (int, string,...??). Parametry pouzije pokud nejsou null.
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="pc"></param>
		/// <returns></returns>
		public virtual object GetObject( string sql, ParameterCollection pc )
		{
			var timeStart = DateTime.Now;
			try {
				DbCommand cmd = CreateCommand();
				OpenConnection();
				PrepareCommand( cmd );
				cmd.CommandText = sql;
				if( pc != null ) {
					FillCommandParameters( cmd, pc );
				}
				SqlTrace.StartTrace( "GetResult", sql, pc );
				var res = cmd.ExecuteScalar();
				SqlTrace.EndTrace();

				WriteTrace( timeStart, "GetResult", sql, pc );
				return res;

			} catch( Exception ex ) {
				this.TryRollbackTransaction();
				log.Error( string.Format( "ERROR DBLib.GetObject: {0}\n{1}\n{2}", ex.Message, sql, ( pc != null ? pc.ToString() : "" ) ), ex );
				WriteTrace( timeStart, "ERROR - GetResult", sql, pc, ex );
				throw new DBLibException( sql, pc, ex );
			} finally {
				if( !IsTransactionOpen ) {
					CloseConnection();
				}
			}
		}
		/// <summary>
		/// Vrati vysledek v podobe stringu. Parametry pouzije pokud nejsou null.
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="pc"></param>
		/// <returns></returns>
		public virtual string GetResult( string sql, ParameterCollection pc )
		{
			object o = GetObject( sql, pc );
			if( o != null )
				return o.ToString();
			return string.Empty;
		}
		/// <summary>
		/// Vrati vysledek v podobe Long. Parametry pouzije pokud nejsou null.
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="pc"></param>
		/// <returns>Pokud se ve vysledku nenachazi cislo, vraci long.MinValue</returns>
		public virtual long GetLongResult( string sql, ParameterCollection pc )
		{
			string s = GetResult( sql, pc );

			long l;
			if( long.TryParse( s, out l ) )
				return l;
			return long.MinValue;
		}
		/// <summary>
		/// Vrati vysledek v podobe Decimalu. Parametry pouzije pokud nejsou null.
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="pc"></param>
		/// <returns>Pokud se ve vysledku nenachazi cislo, vraci -1.0</returns>
		public virtual decimal GetDecimalResult( string sql, ParameterCollection pc )
		{
			string s = GetResult( sql, pc );

			decimal d;
			if( decimal.TryParse( s, out d ) )
				return d;
			return -1M;
		}

		/// <summary>
		/// Provede sql prikaz bez parametru.
		/// </summary>
		public void ExecuteNonQuery( string sql )
		{
			ExecuteNonQuery( sql, null );
		}
		/// <summary>
		/// Provede sql prikaz vraci pocet zmenenych radku. Parametry pouzije pokud nejsou null.
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="pc"></param>
		/// <returns></returns>
		public virtual int ExecuteNonQuery( string sql, ParameterCollection pc )
		{
			return ExecuteNonQuery( sql, pc, true );
		}
		private int ExecuteNonQuery( string sql, ParameterCollection pc, bool useTransaction )
		{
			DateTime timeStart = DateTime.Now;
			try {
				DbCommand cmd = CreateCommand();
				this.OpenConnection();
				bool localTran = false;
				if( useTransaction ) {
					// With useTransaction the command runs in a transaction opened here, unless
					// one is already open, in which case it joins it.
					localTran = BeginTransaction();
				}
				PrepareCommand( cmd );
				cmd.CommandText = sql;
				if( pc != null ) {
					FillCommandParameters( cmd, pc );
				}

				SqlTrace.StartTrace( "ExecuteNonQuery", sql, pc );
				int retVal = cmd.ExecuteNonQuery();

				// The journal event is raised only after the command succeeded and before the
				// local commit.
				CallOnJournalEvent( JournalEventType.ExecuteNonQuery, sql, pc );
				if( localTran )
					CommitTransaction();

				SqlTrace.EndTrace();

				WriteTrace( timeStart, "ExecuteNonQuery", sql, pc );
				return retVal;
			} catch( Exception ex ) {
				this.TryRollbackTransaction();
				log.Error( string.Format( "ERROR DBLib.ExecuteNonQuery: {0}\n{1}\n{2}", ex.Message, sql, ( pc != null ? pc.ToString() : "" ) ), ex );
				WriteTrace( timeStart, "ERROR - ExecuteNonQuery", sql, pc, ex );
				throw new DBLibException( sql, pc, ex );
			} finally {
				if( !IsTransactionOpen ) {
					CloseConnection();
				}
			}
		}

		/// <summary>
		/// Provede proceduru. Parametry pouzije pokud nejsou null.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="pc"></param>
		public virtual void ExecuteProcedure( string name, ParameterCollection pc )
		{
			DateTime timeStart = DateTime.Now;
			try {
				DbCommand cmd = CreateCommand();
				OpenConnection();
				// A procedure always runs inside a transaction, even when the caller did not open
				// one.
				bool localTran = BeginTransaction();
				PrepareCommand( cmd );
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = name;
				if( pc != null ) {
					FillCommandParameters( cmd, pc );
				}


				SqlTrace.StartTrace( name + "procedure", null, pc );
				cmd.ExecuteNonQuery();

				CallOnJournalEvent( JournalEventType.ExecuteProcedure, name, pc );
				if( localTran )
					CommitTransaction();

				SqlTrace.EndTrace();

				WriteTrace( timeStart, "ExecuteProcedure", name, pc );
			} catch( Exception ex ) {
				this.TryRollbackTransaction();
				log.Error( string.Format( "ERROR DBLib.ExecuteProcedure: {0}\n{1}\n{2}", ex.Message, name, ( pc != null ? pc.ToString() : "" ) ), ex );
				WriteTrace( timeStart, "ERROR - ExecuteProcedure", name, pc, ex );
				throw new DBLibException( name, pc, ex );
			} finally {
				if( !IsTransactionOpen ) {
					CloseConnection();
				}
			}
		}

		/// <summary>
		/// Vraci aktualni cas databaze.
		/// </summary>
		/// <returns></returns>
		public virtual DateTime GetDatabaseTime()
		{
			// Inside a transaction the first database time read is cached, so every call in the
			// same transaction returns the same moment.
			if( IsTransactionOpen ) {
				if( TransactionTime != DateTime.MinValue ) {
					return TransactionTime;
				}
				TransactionTime = GetDatabaseTimeInternal();
				return TransactionTime;
			}
			return GetDatabaseTimeInternal();
		}
		/// <summary>
		/// Funkce pro vypocet aktualniho casu v databazi
		/// </summary>
		/// <returns></returns>
		protected abstract DateTime GetDatabaseTimeInternal();

		/// <summary>
		/// Prevede ' na '' pro Sql.
		/// </summary>
		/// <param name="p"></param>
		/// <returns></returns>
		[Obsolete( "Neposkytuje nic, co DBLib nenabizi v parametrech. Pouzijte radeji parametry." )]
		public string ConvertToStringDB( string p )
		{
			return p.Replace( "'", "''" );
		}
		/// <summary>
		/// vraci prikaz pro provedeni SYSDATE v datable. Neposkytuje nic, co DBLib nenabizi v parametrech. Pouzijte radeji parametry.
		/// </summary>
		/// <returns></returns>
		[Obsolete( "Vyzaduje externi funkci, neposkytuje nic, co DBLib nenabizi. Pouzijte radeji parametry." )]
		public abstract string GetSYSDATE();
		/// <summary>
		/// vraci prikaz pro provedeni SYSDATE+p v datable. Neposkytuje nic, co DBLib nenabizi v parametrech. Pouzijte radeji parametry.
		/// </summary>
		/// <returns></returns>
		[Obsolete( "Vyzaduje externi funkci, neposkytuje nic, co DBLib nenabizi. Pouzijte radeji parametry." )]
		public string GetSYSDATE( int p )
		{
			// Adds p seconds as a fraction of a day. Example: p = 90 gives "+90/24/60/60", about
			// 0.00104 of a day.
			return GetSYSDATE() + "+" + p + "/24/60/60";
		}
		/// <summary>
		/// vraci prikaz pro provedeni datumu dt v databazi jako string. Neposkytuje nic, co DBLib nenabizi v parametrech. Pouzijte radeji parametry.
		/// </summary>
		/// <param name="dt"></param>
		/// <returns></returns>
		[Obsolete( "Pouzijte radeji parametry." )]
		public abstract string GetDateStringFormat( DateTime dt );

		/// <summary>
		/// Provede concat
		/// </summary>
		/// <param name="columns"></param>
		/// <returns>concat vsech column v prikaze</returns>
		/// <exception cref="Exception">Neznamy LocalSqlType </exception>
		public string GetConcatString( params string[] columns )
		{
			if( this is OracleLib ) {
				return String.Join( "||", columns );
			} else if( this is SQLLib ) {
				string result = "";
				string concat = "";
				foreach( string column in columns ) {
					// Each column is wrapped in isnull because in SQL Server adding a NULL string
					// makes the whole result NULL. Only the columns after the first are joined by "+".
					result += concat + "isnull(" + column + ",'')";
					concat = "+";
				}
				return result;
			} else {
				throw new Exception( "Unimplemented" );
			}
		}

		/// <summary>
		/// Returns a new id for the entity; used by InsertOrUpdateRecord when idValue is 0.
		/// </summary>
		public abstract long IdGen( string EntityName, string ObjectName );

		/// <summary>
		/// typ pripojeni pro sql
		/// </summary>
		protected DbConnection Connection;

		/// <summary>
		/// Transakce pro Sql
		/// </summary>
		protected DbTransaction Transaction;
		/// <summary>
		/// cas v databazi po zacatku transakce
		/// </summary>
		protected DateTime TransactionTime;

		/// <summary>
		/// Inicializace spojeni s databazi v prislusnem formatu
		/// </summary>
		/// <param name="connectString"></param>
		protected abstract void InitConnection( string connectString );
		/// <summary>
		/// Vraci command v prislusnem formatu
		/// </summary>
		/// <returns></returns>
		protected abstract DbCommand CreateCommand();
		/// <summary>
		/// Vraci schopnost adapteru vkladat data do datable
		/// </summary>
		/// <param name="command"></param>
		/// <returns></returns>
		protected abstract DbDataAdapter GetDataAdapter( DbCommand command );

		/// <summary>
		/// Vraci parametr k systemu SQL
		/// </summary>
		/// <returns></returns>
		public abstract DbParameter CreateParameter();

		internal void PrepareCommand( DbCommand cmd )
		{
			cmd.Connection = Connection;
			cmd.CommandType = CommandType.Text;
			cmd.CommandTimeout = CommandTimeout;
			cmd.Transaction = Transaction;

		}

		/// <summary>
		/// prida parametry k danemu commandu
		/// </summary>
		/// <param name="command"></param>
		/// <param name="pc"></param>
		public virtual void FillCommandParameters( DbCommand command, ParameterCollection pc )
		{
			// A multi-parameter is expanded into its separate parameters, so one logical value can
			// fill several placeholders.
			foreach( DbParameter dpb in pc.Parameters ) {
				DBMultiParameter mdp = dpb as DBMultiParameter;
				if( mdp == null ) {
					command.Parameters.Add( dpb );
				} else {
					DbParameter[] parameters = mdp.GetParameters();
					foreach( DbParameter param in parameters ) {
						command.Parameters.Add( param );
					}
				}
			}
		}

		/// <summary>
		/// Zapise radek trasování sql prikazu
		/// </summary>
		protected void WriteTrace( DateTime start, string message, string sql, ParameterCollection pc )
		{
			WriteTrace( start, message, sql, pc, null );
		}
		private void WriteTrace( DateTime start, string message, string sql, ParameterCollection pc, Exception e )
		{
			// Errors are always traced, ordinary statements only when IsTrace is set; nothing is
			// written without a trace listener.
			if( !IsTrace && e == null )
				return;

			if (System.Diagnostics.Trace.Listeners.Count == 0)
				return;
			try {
				// The line is one CSV record: hash of the instance, ticks, message, user, seconds
				// taken, sql, parameters and error text, quoted.
				System.Diagnostics.Trace.WriteLine( String.Format( "{0},{1},\"{2}\",{3},{4},\"{5}\",\"{6}\",\"{7}{8}",
						GetHashCode(),
						DateTime.Now.Ticks,
						message,
						IDUser,
						GetTimeSecondsDiff( start ),
						sql,
						( pc != null ? " " + pc : "" ),
						( e != null ? e.Message : "" ),
						'"' ) );
			} catch {
				//Zkusime to bez parametru
				System.Diagnostics.Trace.WriteLine( String.Format( "{0},{1},\"{2}\",{3},{4},\"{5}\",\"PC TOO LONG\",\"{6}{7}",
						GetHashCode(),
						DateTime.Now.Ticks,
						message,
						IDUser,
						GetTimeSecondsDiff( start ),
						sql,
						( e != null ? e.Message : "" ),
						'"' ) );
			}

		}
		/// <summary>
		/// vraci rozdil casu v sekundach
		/// </summary>
		/// <returns></returns>
		protected string GetTimeSecondsDiff( DateTime from )
		{
			//http://msdn.microsoft.com/en-us/library/system.globalization.cultureinfo.invariantculture.aspx
			// Invariant culture je kultura nezavisla na jazyce nebo regionalnim nastaveni
			TimeSpan ts = DateTime.Now - from;
			// Invariant culture keeps a dot as decimal separator so the CSV columns do not break
			// under a culture that uses a comma.
			return ts.TotalSeconds.ToString( CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// otevření sql spojení
		/// </summary>
		protected virtual void OpenConnection()
		{
			if( Connection.State != ConnectionState.Open ) {
				Connection.Open();
				// A freshly opened connection has no transaction, so an old one from a previous
				// connection is dropped.
				Transaction = null;

				// Initial command for every connection. For example "SET SCHEMA XXX"
				if( !string.IsNullOrEmpty( InitCommand ) ) {
					DbCommand cmd = CreateCommand();
					PrepareCommand( cmd );
					cmd.CommandText = InitCommand;
					cmd.ExecuteNonQuery();

				}
			}
		}
		/// <summary>
		/// Zavření připojení k DB
		/// </summary>
		protected virtual void CloseConnection()
		{
			if( Connection.State == ConnectionState.Open ) {
				Connection.Close();
			}
		}
		/// <summary>
		/// Destruktor, bezi v samostatnem vlakne. Nezapomenout spojeni zavrit.
		/// </summary>
		~DBLib()
		{
			try {
				CloseConnection();
			} catch( Exception ex ) {
				log.Error( ex );
			}
		}
		/// <param name="tableName"></param>
		/// <param name="objectName"></param>
		/// <param name="idColumn"></param>
		/// <param name="idValue"></param>
		/// <param name="pc"></param>
		/// <returns></returns>
		public virtual long InsertOrUpdateRecord( string tableName, string objectName, string idColumn, long idValue, ParameterCollection pc )
		{
			return InsertOrUpdateRecord( tableName, objectName, idColumn, idValue, false, pc );
		}
		/// <summary>
		/// Update / Insert radku. 
		/// </summary>
		/// <param name="tableName">Nazev tabulky</param>
		/// <param name="objectName">Nazev objektu pro ID generator</param>
		/// <param name="idColumn">Nazev sloupce v tabulce ve kterem je ulozen unikátni identifikator radku</param>
		/// <param name="idValue">Parametr pro ulozeni - Unikatni identifikator radku, pokud je 0 generuje se novy, pokud je idValue &gt;0 a neexistuje tak se to samo vlozi</param>
		/// <param name="pc">Polozky pro ulozeni. Parametr idColumn funkce automaticky doplni</param>
		/// <param name="alwaysInsert">pokud je true, vzdy se radek vklada</param>
		/// <returns>Novy, nebo stavajici ID radku</returns>
		public virtual long InsertOrUpdateRecord( string tableName, string objectName, string idColumn, long idValue, bool alwaysInsert, ParameterCollection pc )
		{
			StringBuilder sb = new StringBuilder();
			// An id above zero updates the existing row; zero or less, alwaysInsert, or an id that
			// no row has yet, inserts.
			ParameterCollection idPc = new ParameterCollection( this );
			idPc.Add( idColumn, idValue );
			if( !alwaysInsert && idValue > 0 && GetLongResult( "select count(*) from " + tableName + " where " + idColumn + " = @" + idColumn, idPc ) > 0 ) {
				// update
				sb.Append( "update " + tableName + " set " );
				string sep = "";
				foreach( DbParameter p in pc.Parameters ) {
					sb.Append( sep + p.ParameterName + " = " );
					sb.Append( "@" + p.ParameterName );
					sep = ", ";
				}
				sb.Append( " where " + idColumn + "= @" + idColumn );
				// The id parameter is added after the SET list is built, so it appears only in the
				// WHERE clause.
				pc.Add( idColumn, idValue );
			} else {
				// insert
				sb.Append( "insert into " + tableName + " (" );
				StringBuilder strVal = new StringBuilder();
				string sep = "";
				// Only zero generates a new id; a negative idValue is inserted as given.
				if( idValue == 0 ) {
					idValue = IdGen( tableName, objectName );
				}
				pc.Add( idColumn, idValue );
				foreach( DbParameter p in pc.Parameters ) {
					sb.Append( sep + p.ParameterName );

					// In the insert, parameter names get an "a" prefix while column names keep the
					// original; the caller's parameters are renamed, so reusing pc afterwards sees
					// the prefixed names.
					p.ParameterName = "a" + p.ParameterName;
					strVal.Append( sep + "@" + p.ParameterName );
					sep = ", ";
				}
				sb.Append( ") values (" );
				sb.Append( strVal );
				sb.Append( ")" );
			}

			ExecuteNonQuery( sb.ToString(), pc );
			return idValue;
		}
		/// <summary>
		/// Update / Insert radku. 
		/// UPOZORNENI EXPERIMENTALNI/NEOVERENA METODA, SQLInjection https://en.wikipedia.org/wiki/SQL_injection
		/// </summary>
		/// <param name="tableName">Nazev tabulky</param>
		/// <param name="objectName">Nazev objektu pro ID generator</param>
		/// <param name="idColumn">Nazev sloupce v tabulce ve kterem je ulozen unikátni identifikator radku</param>
		/// <param name="idValue">Parametr pro ulozeni - Unikatni identifikator radku, pokud je 0 generuje se novy, pokud je idValue &gt;0 a neexistuje tak se to samo vlozi</param>
		/// <param name="DR">Polozky pro ulozeni.</param>
		/// <returns>Novy, nebo stavajici ID radku</returns>
		public virtual long InsertOrUpdateRecord( string tableName, string objectName, string idColumn, long idValue, DataRow DR )
		{
			ParameterCollection pc = ParameterCollection.CreateFromDataTable( this, DR, idColumn );
			return InsertOrUpdateRecord( tableName, objectName, idColumn, idValue, pc );
		}
		/// <summary>
		/// Update / Insert radku. 
		/// UPOZORNENI EXPERIMENTALNI/NEOVERENA METODA, SQLInjection https://en.wikipedia.org/wiki/SQL_injection
		/// </summary>
		/// <param name="tableName">Nazev tabulky</param>
		/// <param name="objectName">Nazev objektu pro ID generator</param>
		/// <param name="idColumn">Nazev sloupce v tabulce ve kterem je ulozen unikátni identifikator radku</param>
		/// <param name="idValue">Parametr pro ulozeni - Unikatni identifikator radku, pokud je 0 generuje se novy, pokud je idValue &gt;0 a neexistuje tak se to samo vlozi</param>
		/// <param name="alwaysInsert">pokud je true, vzdy se radek vklada</param>
		/// <param name="DR">Polozky pro ulozeni.</param>
		/// <returns>Novy, nebo stavajici ID radku</returns>
		public virtual long InsertOrUpdateRecord( string tableName, string objectName, string idColumn, long idValue, bool alwaysInsert, DataRow DR )
		{
			ParameterCollection pc = ParameterCollection.CreateFromDataTable( this, DR, idColumn );
			return InsertOrUpdateRecord( tableName, objectName, idColumn, idValue, alwaysInsert, pc );
		}


		/// <summary>
		/// Ulozi odpovidajici vlastnosti objektu do tabulky definovane pomoci atributu tridy a vlastnosti.
		/// </summary>
		/// <param name="ToSave"></param>
		/// <param name="ID"></param>
		/// <param name="AllwaysInsert"></param>
		/// <returns></returns>
		public long InsertOrUpdateRecord( object ToSave, long ID, bool AllwaysInsert )
		{
			Dictionary<string, System.Reflection.PropertyInfo> att = ColumnAttribute.GetColumnAttributes( ToSave );
			TableAttribute ta = TableAttribute.GetTableAttribute( ToSave );

			ParameterCollection pc = new ParameterCollection( this );
			foreach( string prop in att.Keys ) {
				object o = att[ prop ].GetValue( ToSave, null );
				// Null property values become DBNull so the parameter is sent as a database null.
				o = o == null ? DBNull.Value : o;
				pc.Add( prop, o );
			}
			return InsertOrUpdateRecord( ta.TableName, ToSave.GetType().Name, ta.IdColumn, ID, AllwaysInsert, pc );
		}
		/// <summary>
		/// Nacte odpovidajici vlastnosti objektu z tabulky definovane pomoci atributu tridy a vlastnosti.
		/// </summary>
		/// <param name="ToLoad"></param>
		/// <param name="ID"></param>
		public void LoadRecord( object ToLoad, long ID )
		{
			Dictionary<string, System.Reflection.PropertyInfo> att = ColumnAttribute.GetColumnAttributes( ToLoad );
			TableAttribute ta = TableAttribute.GetTableAttribute( ToLoad );

			string sql = "select * from " + ta.TableName + " where " + ta.IdColumn + " = @idv";

			ParameterCollection pc = new ParameterCollection( this );
			pc.Add( "idv", ID );

			DataTable dt = GetDataTable( ToLoad.GetType().Name, sql, pc );

			// Exactly one row must match; none or several throws.
			if( dt.Rows.Count != 1 )
				throw new Exception( string.Format( "Object not loaded! {0}", dt.Rows.Count ) );

			foreach( DataRow dr in dt.Rows ) {
				foreach( string prop in att.Keys ) {
					System.Reflection.PropertyInfo p = att[ prop ];
					object o = dr[ prop ];
					// DBNull becomes null; for non-nullable properties Convert turns null into 0,
					// empty string or DateTime.MinValue rather than throwing.
					o = ( ( o == DBNull.Value ) ? null : o );
					if( p.PropertyType == typeof( long ) ) {
						p.SetValue( ToLoad, Convert.ToInt64( o ), null );
					} else if( p.PropertyType == typeof( long? ) ) {
						p.SetValue( ToLoad, o == null ? (long?)null : Convert.ToInt64( o ), null );
					} else if( p.PropertyType == typeof( string ) ) {
						p.SetValue( ToLoad, Convert.ToString( o ), null );
					} else if( p.PropertyType == typeof( DateTime ) ) {
						p.SetValue( ToLoad, Convert.ToDateTime( o ), null );
					} else if( p.PropertyType == typeof( DateTime? ) ) {
						p.SetValue( ToLoad, o == null ? (DateTime?)null : Convert.ToDateTime( o ), null );
					} else if( p.PropertyType == typeof( decimal ) ) {
						p.SetValue( ToLoad, Convert.ToDecimal( o ), null );
					} else if( p.PropertyType == typeof( decimal? ) ) {
						p.SetValue( ToLoad, o == null ? (Decimal?)null : Convert.ToDecimal( o ), null );
					} else if( p.PropertyType == typeof( double ) ) {
						p.SetValue( ToLoad, Convert.ToDouble( o ), null );
					} else if( p.PropertyType == typeof( double? ) ) {
						p.SetValue( ToLoad, o == null ? (Double?)null : Convert.ToDouble( o ), null );
					} else if( p.PropertyType == typeof( int ) ) {
						p.SetValue( ToLoad, Convert.ToInt32( o ), null );
					} else if( p.PropertyType == typeof( int? ) ) {
						p.SetValue( ToLoad, o == null ? (int?)null : Convert.ToInt32( o ), null );
					} else if( p.PropertyType == typeof( byte[] ) ) {
						// A byte[] column is assigned as is; a value of another type makes this
						// cast throw.
						p.SetValue( ToLoad, (byte[])o, null );
					} else {
						throw new Exception( "Invalid type " + p.PropertyType.Name );
					}
				}
			}
		}
		/// <summary>
		/// Closing errors are swallowed so Dispose never throws; the finalizer stays registered and
		/// closes again later.
		/// </summary>
		public void Dispose()
		{
			try {
				CloseConnection();
			} catch { }
		}

		void IDisposable.Dispose()
		{
			Dispose();
		}
	}


	public class DBLibException : Exception
	{
		private string mSql;
		public string Sql {
			get { return mSql; }
			set { mSql = value; }
		}
		public string ParValues {
			get { return mParValues; }
			set { mParValues = value; }
		}
		private string mParValues = "";
		/// <summary>
		/// The message holds the inner message, the SQL and the parameters separated by dashed
		/// lines so a log shows the failing statement.
		/// </summary>
		public DBLibException( string sql, ParameterCollection pc, Exception inner )
			: base( ( inner != null ? inner.Message : "" ) + "\r\n----------\r\n"
				+ sql + "\r\n----------\r\n"
				+ ( pc != null ? pc.ToString() : "" )
				, inner )
		{
			mSql = sql;
			if( pc != null ) {
				mParValues = pc.ToString();
			}
		}

		public override string ToString()
		{
			return base.ToString() + "\r\n" + Sql + "\r\n" + ParValues;
		}

		/// <summary>
		/// The SQL and parameters are appended to the stack trace too, so loggers that print only
		/// the stack still show them.
		/// </summary>
		public override string StackTrace {
			get {
				return base.StackTrace + "\r\n" + Sql + "\r\n" + ParValues;
			}
		}

	}
}
