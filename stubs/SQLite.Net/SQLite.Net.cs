// Stand-in for SQLite.Net-PCL, which is not served here: only the members that the app's
// ScannerDatabase, its tables and SQLite_Android call. The storage itself is handed on to
// Mono.Data.Sqlite. Guid is kept as text, bool as 0/1, DateTime as ticks and decimal as text,
// both in rows and in the ? parameters of raw SQL, so they read back and compare equal.
// Table<T>() hands back a TableQuery<T> whose Where and FirstOrDefault run a string Contains
// in their predicate as SQLite's LIKE does, ignoring the case of ASCII letters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Mono.Data.Sqlite;

namespace SQLite.Net.Interop
{
    public interface ISQLitePlatform
    {
    }
}

namespace SQLite.Net.Platform.XamarinAndroid
{
    public class SQLitePlatformAndroid : SQLite.Net.Interop.ISQLitePlatform
    {
    }
}

namespace SQLite.Net.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class NotNullAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class AutoIncrementAttribute : Attribute
    {
    }
}

namespace SQLite.Net
{
    using SQLite.Net.Attributes;

    public class SQLiteConnection
    {
        readonly SqliteConnection m_connection;

        public SQLiteConnection(SQLite.Net.Interop.ISQLitePlatform platform, string databasePath)
        {
            m_connection = new SqliteConnection("Data Source=" + databasePath);
            m_connection.Open();
        }

        public int CreateTable<T>()
        {
            Type type = typeof(T);
            string strColumns = string.Join(", ", Columns(type).Select(ColumnDefinition));
            Execute("create table if not exists " + Quote(type.Name) + " (" + strColumns + ")");

            // An existing table keeps its rows and gets the columns it lacks.
            var listExisting = new List<string>();
            using (var cmd = Command("pragma table_info(" + Quote(type.Name) + ")"))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    listExisting.Add(reader.GetString(1).ToLowerInvariant());
                }
            }
            foreach (PropertyInfo prop in Columns(type).Where(p => !listExisting.Contains(p.Name.ToLowerInvariant())))
            {
                Execute("alter table " + Quote(type.Name) + " add column " + Quote(prop.Name) + " " + SqlType(prop.PropertyType));
            }
            return 0;
        }

        public TableQuery<T> Table<T>() where T : new()
        {
            // Reads every row of the table at once, when Table is called, and Where then filters
            // them in memory; SQLite.Net-PCL's TableQuery runs no SQL until it is enumerated and
            // sends Where to SQLite as a WHERE clause, so rows written between the two steps show
            // up there but not here.
            return new TableQuery<T>(Query<T>("select * from " + Quote(typeof(T).Name)));
        }

        public List<T> Query<T>(string query, params object[] args) where T : new()
        {
            var listResult = new List<T>();
            using (var cmd = Command(query, args))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    T item = new T();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        PropertyInfo prop = typeof(T).GetProperty(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                        if (prop != null && prop.CanWrite)
                        {
                            prop.SetValue(item, FromStorage(reader.GetValue(i), prop.PropertyType));
                        }
                    }
                    listResult.Add(item);
                }
            }
            return listResult;
        }

        public int Insert(object obj)
        {
            return Insert(obj, "insert");
        }

        public int InsertOrReplace(object obj)
        {
            return Insert(obj, "insert or replace");
        }

        public int InsertAll(IEnumerable objects)
        {
            // Inserts row by row with no transaction, so a failure partway leaves the earlier rows
            // in place, unlike SQLite.Net-PCL, which wraps the whole batch in one transaction.
            return objects.Cast<object>().Sum(obj => Insert(obj));
        }

        public int InsertOrReplaceAll(IEnumerable objects)
        {
            return objects.Cast<object>().Sum(obj => InsertOrReplace(obj));
        }

        public int Update(object obj)
        {
            Type type = obj.GetType();
            PropertyInfo propKey = PrimaryKey(type);
            List<PropertyInfo> listColumns = Columns(type).Where(p => p != propKey).ToList();
            string strSet = string.Join(", ", listColumns.Select(p => Quote(p.Name) + " = ?"));
            var listArgs = listColumns.Select(p => p.GetValue(obj)).ToList();
            listArgs.Add(propKey.GetValue(obj));
            return Execute("update " + Quote(type.Name) + " set " + strSet + " where " + Quote(propKey.Name) + " = ?", listArgs.ToArray());
        }

        public int Delete<T>(object primaryKey)
        {
            return Execute("delete from " + Quote(typeof(T).Name) + " where " + Quote(PrimaryKey(typeof(T)).Name) + " = ?", primaryKey);
        }

        public int DeleteAll<T>()
        {
            return Execute("delete from " + Quote(typeof(T).Name));
        }

        int Insert(object obj, string strVerb)
        {
            Type type = obj.GetType();
            // A plain insert leaves an AutoIncrement key to SQLite and sets the new key back.
            List<PropertyInfo> listColumns = Columns(type).Where(p => strVerb != "insert" || !p.IsDefined(typeof(AutoIncrementAttribute))).ToList();
            string strSql = strVerb + " into " + Quote(type.Name) + " (" + string.Join(", ", listColumns.Select(p => Quote(p.Name))) +
                ") values (" + string.Join(", ", listColumns.Select(p => "?")) + ")";
            int intCount = Execute(strSql, listColumns.Select(p => p.GetValue(obj)).ToArray());

            PropertyInfo propAuto = Columns(type).FirstOrDefault(p => p.IsDefined(typeof(AutoIncrementAttribute)));
            if (propAuto != null && strVerb == "insert")
            {
                using (var cmd = Command("select last_insert_rowid()"))
                {
                    propAuto.SetValue(obj, FromStorage(cmd.ExecuteScalar(), propAuto.PropertyType));
                }
            }
            return intCount;
        }

        int Execute(string query, params object[] args)
        {
            using (var cmd = Command(query, args))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        SqliteCommand Command(string query, params object[] args)
        {
            var cmd = new SqliteCommand(query, m_connection);
            foreach (object arg in args)
            {
                cmd.Parameters.Add(new SqliteParameter { Value = ToStorage(arg) });
            }
            return cmd;
        }

        static List<PropertyInfo> Columns(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite).ToList();
        }

        static PropertyInfo PrimaryKey(Type type)
        {
            return Columns(type).First(p => p.IsDefined(typeof(PrimaryKeyAttribute)));
        }

        static string ColumnDefinition(PropertyInfo prop)
        {
            string strDefinition = Quote(prop.Name) + " " + SqlType(prop.PropertyType);
            if (prop.IsDefined(typeof(PrimaryKeyAttribute)))
                strDefinition += " primary key";
            if (prop.IsDefined(typeof(AutoIncrementAttribute)))
                strDefinition += " autoincrement";
            if (prop.IsDefined(typeof(NotNullAttribute)))
                strDefinition += " not null";
            return strDefinition;
        }

        /// <summary>
        /// Every type but int, bool and DateTime gets varchar here, long, double and decimal
        /// included, where SQLite.Net-PCL maps long to bigint and double and decimal to float.
        /// </summary>
        static string SqlType(Type type)
        {
            if (type == typeof(int) || type == typeof(bool) || type == typeof(DateTime))
                return "integer";
            return "varchar";
        }

        static string Quote(string strName)
        {
            return "\"" + strName + "\"";
        }

        static object ToStorage(object value)
        {
            if (value is Guid || value is decimal)
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            if (value is bool)
                return (bool)value ? 1L : 0L;
            if (value is DateTime)
                return ((DateTime)value).Ticks;
            return value;
        }

        static object FromStorage(object value, Type type)
        {
            if (value == null || value is DBNull)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(Guid))
                return Guid.Parse(Convert.ToString(value));
            if (type == typeof(bool))
                return Convert.ToInt64(value) != 0;
            if (type == typeof(DateTime))
                return new DateTime(Convert.ToInt64(value));
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    public class TableQuery<T> : IEnumerable<T>
    {
        readonly IEnumerable<T> m_rows;

        internal TableQuery(IEnumerable<T> rows)
        {
            m_rows = rows;
        }

        public TableQuery<T> Where(Expression<Func<T, bool>> exprPredicate)
        {
            return new TableQuery<T>(m_rows.Where(Compile(exprPredicate)));
        }

        public T FirstOrDefault(Expression<Func<T, bool>> exprPredicate)
        {
            return m_rows.FirstOrDefault(Compile(exprPredicate));
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        static Func<T, bool> Compile(Expression<Func<T, bool>> exprPredicate)
        {
            return ((Expression<Func<T, bool>>)new LikeRewriter().Visit(exprPredicate)).Compile();
        }
    }

    // Turns text.Contains(part) into Like(text, part): like ('%' || part || '%') in SQLite.
    class LikeRewriter : ExpressionVisitor
    {
        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            if (node.Method.DeclaringType == typeof(string) && node.Method.Name == "Contains")
                return Expression.Call(typeof(LikeRewriter).GetMethod("Like"), Visit(node.Object), Visit(node.Arguments[0]));
            return base.VisitMethodCall(node);
        }

        public static bool Like(string strText, string strPart)
        {
            return strText != null && strPart != null && AsciiLower(strText).Contains(AsciiLower(strPart));
        }

        static string AsciiLower(string strText)
        {
            return new string(strText.Select(c => c >= 'A' && c <= 'Z' ? (char)(c + 32) : c).ToArray());
        }
    }
}
