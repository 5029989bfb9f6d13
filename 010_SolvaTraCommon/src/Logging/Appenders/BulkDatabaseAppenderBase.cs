using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using log4net.Appender;
using log4net.Core;

namespace SolvaTra.Common.Logging.Appenders
{
    /// <summary>
    /// Buffers logging events and sends each full buffer to a Microsoft SQL database as one
    /// command built by the subclass (ConnectionString and StoredProcedure come from the log4net
    /// configuration).
    /// </summary>
    public abstract class BulkDatabaseAppenderBase : BufferingAppenderSkeleton
    {
        protected SqlConnection _connection;
        protected string _storedProcedure;

        public string ConnectionString { get; set; }

        public string StoredProcedure
        {
            get { return _storedProcedure; }
            set { _storedProcedure = value; }
        }

        public override void ActivateOptions()
        {
            base.ActivateOptions();
            OpenConnection();
        }

        protected override void OnClose()
        {
            base.OnClose();
            if (_connection != null)
            {
                try
                {
                    _connection.Dispose();
                }
                catch (Exception ex)
                {
                    ErrorHandler.Error("Could not close database connection", ex);
                }

                _connection = null;
            }
        }

        protected override void SendBuffer(LoggingEvent[] events)
        {
            if (_connection == null || _connection.State != System.Data.ConnectionState.Open)
                OpenConnection();

            using (SqlCommand command = GetCommand(events))
            {
                if (command == null)
                    return;
                try
                {
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    ErrorHandler.Error("Could not write logging events to the database [" + _storedProcedure + "]", ex);
                }
            }
        }

        /// <summary>
        /// Builds the command that writes the batch, or null when it cannot be built.
        /// </summary>
        protected abstract SqlCommand GetCommand(IEnumerable<LoggingEvent> logEvent);

        /// <summary>
        /// The value's text cut to maxLength characters, or DBNull for null.
        /// </summary>
        protected static object GetStringValue(object value, int maxLength)
        {
            if (value == null)
                return DBNull.Value;

            string text = value.ToString();
            return text.Length > maxLength ? text.Substring(0, maxLength) : text;
        }

        private void OpenConnection()
        {
            try
            {
                if (_connection != null)
                    _connection.Dispose();
                _connection = new SqlConnection(ConnectionString);
                _connection.Open();
            }
            catch (Exception ex)
            {
                ErrorHandler.Error("Could not open database connection", ex);
                _connection = null;
            }
        }
    }
}
