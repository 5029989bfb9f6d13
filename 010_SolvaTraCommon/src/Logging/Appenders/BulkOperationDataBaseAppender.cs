/*
 * Turns a batch of log4net events into a single stored-procedure call. GetCommand builds a
 * DataTable with one row per event and passes it as the table-valued parameter @OpBulk. Host,
 * user, component id and version come from GlobalContext; the rest comes from each event's
 * properties. Row values are positional, so the order in GetDataTable must match CreateDataTable's
 * columns and the table type on the server.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using SolvaTra.Common.Logging.Appenders;

namespace SolvaTra.Common.Logging.Appenders
{
    /// <summary>
    /// Appends logging events in bulk to a Microsoft SQL database through a stored procedure.
    /// </summary>
    public class BulkOperationDataBaseAppender : BulkDatabaseAppenderBase
    {
        protected override SqlCommand GetCommand(IEnumerable<log4net.Core.LoggingEvent> logEvent)
        {
            SqlCommand cmd = null;

            // With no connection the method returns null without building anything.
            if (_connection != null)
            {
                try
                {
                    // Building the table first means a row that fails conversion throws here and
                    // lands in the catch before any command exists.
                    DataTable opTable = GetDataTable(logEvent);

                    cmd = _connection.CreateCommand();
                    cmd.CommandText = _storedProcedure;
                    cmd.CommandType = CommandType.StoredProcedure;

                    SqlParameter toParam = cmd.Parameters.AddWithValue("@OpBulk", opTable);
                    // Structured makes SqlClient send the DataTable as a table-valued parameter,
                    // whose columns are matched to the server type by position.
                    toParam.SqlDbType = SqlDbType.Structured;
                }
                catch(Exception ex)
                {
                    // The error goes to the appender's ErrorHandler, so the exception does not
                    // leave this method.
                    ErrorHandler.Error("Could not create database command [" + _storedProcedure + "]", ex);

                    if (cmd != null)
                    {
                        try
                        {
                            cmd.Dispose();
                        }
                        catch
                        { }
                    }
                }   
            }

            return cmd;
        }

        #region Utils

        private static DataTable GetDataTable(IEnumerable<log4net.Core.LoggingEvent> logEvents)
        {
            var targetDataTable = CreateDataTable();

            foreach (var logEvent in logEvents)
            {
                // Read inside the loop, so every row takes the values current when the batch is
                // built; a null component id or version becomes DBNull.
                var componentId = GlobalContext.ComponentId;
                var version = GlobalContext.Version;
                var hostname = GlobalContext.Hostname;
                var username = GlobalContext.Username;

                // The GDC property fills the Guid column. A missing Operation is stored as "---",
                // while a missing Successful or ExecutionTime becomes DBNull. Each string passes
                // through GetStringValue with a per-column number (200, 150, 50, 1000).
                var gdc = logEvent.Properties["GDC"];
                var operation = logEvent.Properties["Operation"];
                var subOperation = logEvent.Properties["SubOperation"];
                var operationData = logEvent.Properties["OperationData"];
                var successful = logEvent.Properties["Successful"];
                var executionTime = logEvent.Properties["ExecutionTime"];

                // Add the new row
                targetDataTable.Rows.Add(
                     logEvent.TimeStamp.ToUniversalTime(),
                     componentId == null ? DBNull.Value : (object)componentId.Value,
                     version == null ? DBNull.Value : (object)version.Value,
                     GetStringValue(hostname, 200),
                     GetStringValue(username, 150),
                     GetStringValue(gdc, 50),
                     GetStringValue(operation ?? "---", 200),
                     GetStringValue(subOperation, 200),
                     GetStringValue(operationData, 1000),
                     successful ?? DBNull.Value,
                     executionTime ?? DBNull.Value);
            }

            return targetDataTable;
            
        }

        /// <summary>
        /// Column order and types define the rows GetDataTable adds; Successful must convert to
        /// bool and ExecutionTime to long, or Rows.Add throws.
        /// </summary>
        private static DataTable CreateDataTable()
        {
            var opTable = new DataTable
                              {
                                  Columns =
                                      {
                                          {"UtcTime", typeof (DateTime)},
                                          {"ComponentId", typeof (int)},
                                          {"Version", typeof (int)},
                                          {"HostName", typeof (string)},
                                          {"Username", typeof (string)},
                                          {"Guid", typeof (string)},
                                          {"Operation", typeof (string)},
                                          {"SubOperation", typeof (string)},
                                          {"Data", typeof (string)},
                                          {"Successful", typeof (bool)},
                                          {"ExecutionTime", typeof (long)}
                                      }
                              };
            return opTable;
        }

        #endregion
    }
}
