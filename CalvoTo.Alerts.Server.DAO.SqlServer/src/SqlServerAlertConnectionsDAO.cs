/*
 * Records, removes and looks up connection IDs for an org database and user by calling SQL Server
 * stored procedures. Each public method gets a new connection from GetConnection, opens it, builds
 * a stored-procedure command with named parameters, runs it, and disposes the connection when its
 * using block ends. AddUser and RemoveUser run non-queries. The two GetConnectionIds overloads
 * copy the sConnectionID column of each returned row into a new list. The only state shared
 * between calls is the connection string and logger set in the constructor.
 */
using System;
using System.Collections.Generic;
using CalvoTo.Alerts.Server.DAO.Interfaces;
using CalvoTo.Alerts.Server.Settings;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;

namespace CalvoTo.Alerts.Server.DAO.SqlServer
{
    public class SqlServerAlertConnectionsDAO : IAlertConnectionsDAO
    {
        private readonly string _connectionString;
        private readonly ILogger<SqlServerAlertConnectionsDAO> _logger;

        public SqlServerAlertConnectionsDAO(ILogger<SqlServerAlertConnectionsDAO> logger, ConnectionStrings connectionStrings)
        {
            // The connection string is read once here, and GetConnection reuses it for every call.
            _connectionString = connectionStrings.AlertsConnectionString;
            _logger = logger;
        }

        /// <summary>
        /// If the SqlConnection constructor throws, for example on a malformed connection string,
        /// this logs it and rethrows it to the caller.
        /// </summary>
        private SqlConnection GetConnection()
        {
            try
            {
                return new SqlConnection(_connectionString);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in creating connection");
                throw;
            }
        }

        public void AddUser(string orgDB, string userID, string connectionId)
        {
            using (var cn = GetConnection())
            {
                // Open sits outside GetConnection's try block, so errors raised here reach the
                // caller without being logged by this class.
                cn.Open();
                var cmd = new SqlCommand("spInsertAlertConnection", cn)
                {
                    CommandType = System.Data.CommandType.StoredProcedure
                };

                // For stored procedures these parameters bind by name, so the names must match the
                // procedure's declared parameters.
                cmd.Parameters.Add(new SqlParameter("@sConnectionID", connectionId));
                cmd.Parameters.Add(new SqlParameter("@sOrgDB", orgDB));
                cmd.Parameters.Add(new SqlParameter("@sUserID", userID));

                // The affected-row count is discarded, so callers can't tell whether a row was
                // inserted.
                cmd.ExecuteNonQuery();
            }
        }

        public void RemoveUser(string orgDB, string userID, string connectionId)
        {
            using (var cn = GetConnection())
            {
                cn.Open();
                var cmd = new SqlCommand("spDeleteAlertConnection", cn)
                {
                    CommandType = System.Data.CommandType.StoredProcedure
                };

                cmd.Parameters.Add(new SqlParameter("@sConnectionID", connectionId));
                cmd.Parameters.Add(new SqlParameter("@sOrgDB", orgDB));
                cmd.Parameters.Add(new SqlParameter("@sUserID", userID));

                // Because the row count is ignored, deleting a pair that doesn't exist raises no
                // error from this code.
                cmd.ExecuteNonQuery();
            }
        }

        public List<string> GetConnectionIds(string orgDB)
        {
            var connectionIds = new List<string>();
            using (var cn = GetConnection())
            {
                cn.Open();
                var cmd = new SqlCommand("spSelectAlertConnection1", cn)
                {
                    CommandType = System.Data.CommandType.StoredProcedure
                };

                cmd.Parameters.Add(new SqlParameter("@sOrgDB", orgDB));

                // SingleResult means only the first result set the procedure returns is read.
                var rdr = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult);
                while (rdr.Read())
                {
                    connectionIds.Add(rdr["sConnectionID"].ToString());
                }
            }
            // If no rows match, this returns an empty list rather than null.
            return connectionIds;
        }

		/// <summary>
		/// Works like the one-argument overload but also filters by user, through a different
		/// procedure.
		/// </summary>
		public List<string> GetConnectionIds(string orgDB, string userID)
		{
			var connectionIds = new List<string>();
			using (var cn = GetConnection())
			{
				cn.Open();
				var cmd = new SqlCommand("spSelectAlertConnection2", cn)
				{
					CommandType = System.Data.CommandType.StoredProcedure
				};

                cmd.Parameters.Add(new SqlParameter("@sOrgDB", orgDB));
                cmd.Parameters.Add(new SqlParameter("@sUserID", userID));

				var rdr = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult);
				while (rdr.Read())
				{
					connectionIds.Add(rdr["sConnectionID"].ToString());
				}
			}
			return connectionIds;
		}
	}
}
