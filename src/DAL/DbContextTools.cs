/*
 * Reads and writes order rows in a MySQL table through MySqlConnector. DbContextTools creates a
 * PayDbContext, which owns one connection and one DbTable for the orders table. Entities passed to
 * Add wait in memory until SaveChanges calls Flush, which sends one parameterized INSERT per
 * entity. Find builds a SELECT from column-equality conditions and maps rows back to new entities.
 * Columns are matched by exact name to the entity's public properties that have both a getter and
 * a setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MySqlConnector;
using QuateRo.Domain.Model.Entities;

namespace DAL
{
    /// <summary>
    /// 订单库访问(MariaDB/MySQL，MySqlConnector)。表结构见 CpnHafYearOrders.sql
    /// </summary>
    public class DbContextTools
    {
        /// <summary>
        /// 打开订单库上下文
        /// </summary>
        public PayDbContext DbContext(string conn)
        {
            return new PayDbContext(conn);
        }
    }

    /// <summary>
    /// 订单库上下文：Add 加入待写记录，SaveChanges 以参数化 INSERT 写入
    /// </summary>
    public class PayDbContext : IDisposable
    {
        private readonly MySqlConnection _conn;

        public PayDbContext(string conn)
        {
            _conn = new MySqlConnection(conn);
            CpnHafYearOrders = new DbTable<CpnHafYearOrder>(this, "CpnHafYearOrders");
        }

        /// <summary>
        /// 订单记录表
        /// </summary>
        public DbTable<CpnHafYearOrder> CpnHafYearOrders { get; private set; }

        internal MySqlConnection Connection
        {
            get
            {
                // The connection is opened on first use and reused afterwards. Any state other
                // than Open makes the getter call Open.
                if (_conn.State != System.Data.ConnectionState.Open)
                {
                    _conn.Open();
                }
                return _conn;
            }
        }

        /// <summary>
        /// 写入所有待写记录，返回写入行数
        /// </summary>
        public int SaveChanges()
        {
            return CpnHafYearOrders.Flush();
        }

        public void Dispose()
        {
            _conn.Dispose();
        }
    }

    /// <summary>
    /// 表：列名与实体属性同名，枚举按整数存
    /// </summary>
    public class DbTable<T> where T : class, new()
    {
        private readonly PayDbContext _db;
        private readonly string _table;
        private readonly List<T> _added = new List<T>();
        /// <summary>
        /// This is computed once per entity type and shared by every DbTable of that type. Its
        /// order sets both the column list and the parameter names.
        /// </summary>
        private static readonly PropertyInfo[] _props = typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite).ToArray();

        internal DbTable(PayDbContext db, string table)
        {
            _db = db;
            _table = table;
        }

        /// <summary>
        /// 加入待写记录
        /// </summary>
        public void Add(T entity)
        {
            _added.Add(entity);
        }

        internal int Flush()
        {
            int count = 0;
            var columns = string.Join(",", _props.Select(p => "`" + p.Name + "`"));
            var values = string.Join(",", _props.Select(p => "@" + p.Name));
            foreach (var entity in _added)
            {
                // Table and column names go into the SQL text, while values are bound as
                // parameters. Each entity gets its own command, so count adds up the rows
                // inserted.
                using (var cmd = new MySqlCommand("INSERT INTO `" + _table + "` (" + columns + ") VALUES (" + values + ")", _db.Connection))
                {
                    foreach (var p in _props)
                    {
                        var v = p.GetValue(entity);
                        if (v != null && v.GetType().IsEnum)
                        {
                            // Enum values are written as their integer, so an enum member whose
                            // value is 2 is stored as 2.
                            v = Convert.ToInt32(v);
                        }
                        cmd.Parameters.AddWithValue("@" + p.Name, v ?? DBNull.Value);
                    }
                    count += cmd.ExecuteNonQuery();
                }
            }
            // The pending list is cleared only after every insert returns. If one throws, all
            // entities stay pending, including those already written.
            _added.Clear();
            return count;
        }

        /// <summary>
        /// 按列相等条件查询，按 orderBy 列倒序取前 top 条
        /// </summary>
        public List<T> Find(IDictionary<string, object> where, string orderBy, int top)
        {
            var names = new HashSet<string>(_props.Select(p => p.Name));
            // Keys and orderBy must equal a property name exactly, case included, or an
            // ArgumentException is thrown before any SQL is built.
            if (where.Keys.Any(k => !names.Contains(k)) || !names.Contains(orderBy))
            {
                throw new ArgumentException("列名无效");
            }
            // A top of 0 or less still yields LIMIT 1.
            var sql = "SELECT * FROM `" + _table + "` WHERE " + string.Join(" AND ", where.Keys.Select(k => "`" + k + "`=@" + k))
                + " ORDER BY `" + orderBy + "` DESC LIMIT " + Math.Max(1, top);
            var list = new List<T>();
            using (var cmd = new MySqlCommand(sql, _db.Connection))
            {
                foreach (var w in where)
                {
                    cmd.Parameters.AddWithValue("@" + w.Key, w.Value ?? DBNull.Value);
                }
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var item = new T();
                        foreach (var p in _props)
                        {
                            int i;
                            // Properties with no matching column, and columns holding NULL, leave
                            // the property at the new entity's starting value.
                            try { i = reader.GetOrdinal(p.Name); } catch (IndexOutOfRangeException) { continue; }
                            if (reader.IsDBNull(i))
                            {
                                continue;
                            }
                            var v = reader.GetValue(i);
                            // For a nullable property the underlying type is used, so a value for
                            // an int? property is converted to int. Enums are rebuilt from their
                            // integer value.
                            var type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                            p.SetValue(item, type.IsEnum ? Enum.ToObject(type, Convert.ToInt32(v)) : Convert.ChangeType(v, type));
                        }
                        list.Add(item);
                    }
                }
            }
            return list;
        }
    }
}
