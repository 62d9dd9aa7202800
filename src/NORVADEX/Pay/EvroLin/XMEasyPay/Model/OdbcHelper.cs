/*
 * Runs ODBC commands either inside a caller's transaction or on a connection opened from a
 * connection string. Every public method builds its command through CreateCommand and disposes it
 * after one execution. The transaction overloads reuse tran.Connection and leave commit, rollback
 * and closing to the caller.
 */
using System.Data;
using System.Data.Odbc;

namespace NORVADEX.Pay.EvroLin.XMEasyPay.Model
{
    /// <summary>
    /// ODBC数据库访问
    /// </summary>
    public class OdbcHelper
    {
        /// <summary>
        /// 在事务中执行，返回受影响行数
        /// </summary>
        public static int ExecuteNonQuery(OdbcTransaction tran, CommandType cmdType, string cmdText, params OdbcParameter[] parameters)
        {
            // A null tran throws NullReferenceException here, before any command is built.
            using (OdbcCommand cmd = CreateCommand(tran.Connection, tran, cmdType, cmdText, parameters))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 按连接串执行，返回受影响行数
        /// </summary>
        public static int ExecuteNonQuery(string connectionString, CommandType cmdType, string cmdText, params OdbcParameter[] parameters)
        {
            using (OdbcConnection con = new OdbcConnection(connectionString))
            {
                // The connection is opened per call and closed when the using block ends.
                con.Open();
                using (OdbcCommand cmd = CreateCommand(con, null, cmdType, cmdText, parameters))
                {
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 在事务中执行，返回第一行第一列
        /// </summary>
        public static object ExecuteScalar(OdbcTransaction tran, CommandType cmdType, string cmdText, params OdbcParameter[] parameters)
        {
            using (OdbcCommand cmd = CreateCommand(tran.Connection, tran, cmdType, cmdText, parameters))
            {
                return cmd.ExecuteScalar();
            }
        }

        private static OdbcCommand CreateCommand(OdbcConnection con, OdbcTransaction tran, CommandType cmdType, string cmdText, OdbcParameter[] parameters)
        {
            // A null tran runs the command outside any transaction.
            OdbcCommand cmd = new OdbcCommand(cmdText, con, tran);
            cmd.CommandType = cmdType;
            // Omitting parameters yields an empty array. Only an explicit null reaches this check.
            if (parameters != null)
            {
                // ODBC binds parameters by position to ? placeholders, so the array order must
                // match the SQL.
                cmd.Parameters.AddRange(parameters);
            }
            return cmd;
        }
    }
}
