// Stand-in for SQLite4Unity3d's SQLiteConnection, SQLiteOpenFlags and TableQuery<T>: they hand on to sqlite-net-pcl (namespace SQLite).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SQLite4Unity3d
{
    /// <summary>
    /// Only ReadWrite and Create are defined here, with sqlite-net's values; SQLite4Unity3d's enum
    /// also has ReadOnly and the mutex, cache and file-protection flags.
    /// </summary>
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadWrite = 2,
        Create = 4
    }

    public class SQLiteConnection : SQLite.SQLiteConnection
    {
        // DateTime columns are kept as text, as SQLite4Unity3d does by default.
        public SQLiteConnection(string databasePath, SQLiteOpenFlags openFlags)
            : base(databasePath, (SQLite.SQLiteOpenFlags)openFlags, false)
        {
        }

        public new TableQuery<T> Table<T>() where T : new()
        {
            return new TableQuery<T>(this, base.Table<T>(), null);
        }
    }

    // Class rows: every call is sqlite-net's TableQuery<T> (SQL). Struct rows: sqlite-net 1.11 cannot set the
    // properties of a struct row, so the table is read column by column with sqlite-net's QueryScalars and
    // Where clauses are applied to the rows in memory.
    public class TableQuery<T> : IEnumerable<T>
    {
        private static readonly MethodInfo queryScalars = typeof(SQLite.SQLiteConnection).GetMethod(nameof(SQLite.SQLiteConnection.QueryScalars));
        private readonly SQLite.SQLiteConnection connection;
        private readonly SQLite.TableQuery<T> query;
        private readonly Func<T, bool> filter;

        internal TableQuery(SQLite.SQLiteConnection connection, SQLite.TableQuery<T> query, Func<T, bool> filter)
        {
            this.connection = connection;
            this.query = query;
            this.filter = filter;
        }

        public TableQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            if (!typeof(T).IsValueType)
                return new TableQuery<T>(connection, query.Where(predicate), null);
            Func<T, bool> test = predicate.Compile();
            return new TableQuery<T>(connection, query, filter == null ? test : row => filter(row) && test(row));
        }

        public int Count(Expression<Func<T, bool>> predicate)
        {
            return typeof(T).IsValueType ? Enumerable.Count(Where(predicate)) : query.Count(predicate);
        }

        public T First(Expression<Func<T, bool>> predicate)
        {
            return typeof(T).IsValueType ? Enumerable.First(Where(predicate)) : query.First(predicate);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return typeof(T).IsValueType ? ReadStructRows().Where(row => filter == null || filter(row)).GetEnumerator() : query.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private IEnumerable<T> ReadStructRows()
        {
            SQLite.TableMapping map = query.Table;
            var rows = new List<object>();
            foreach (SQLite.TableMapping.Column column in map.Columns)
            {
                string sql = "select \"" + column.Name + "\" from \"" + map.TableName + "\" order by rowid";
                var values = (IList)queryScalars.MakeGenericMethod(column.ColumnType).Invoke(connection, new object[] { sql, new object[0] });
                for (int i = 0; i < values.Count; i++)
                {
                    if (rows.Count <= i)
                        rows.Add(default(T));
                    column.SetValue(rows[i], values[i]);
                }
            }
            return rows.Cast<T>();
        }
    }
}
