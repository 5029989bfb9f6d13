using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using SolvaTra.Common.Logging;
using SolvaTra.Common.SolvaTraCache;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.DbHandler
{
    /// <summary>
    /// The DB handler pool (DB connection), based on the same database resource path, 
    /// used to DB handler loop, to reduce performance overhead of repeated DB handler
    ///  the expiration of a loop or when manually to force all loop DB handler,
    ///  then release DB connection all the time after a period of time,
    ///  and then recreate the DB handler directly, so that it can make sure
    ///  release DB connection, and also will not because the DB handler loop caused by file locks
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SqliteDbHandlersPool<T> where T : SqliteDbHandler
    {
        private readonly SqliteDbHandlersMultiPool<T> _sqliteDbHandlersMultiPool;

        /// <summary>
        /// Construct of SqliteDbHandlersPool
        /// </summary>
        /// <param name="createHandleAction">Action to create handler</param>
        /// <param name="poolSize">pooling size</param>
        public SqliteDbHandlersPool(Func<T> createHandleAction, int poolSize = 5)
        {
            // Both keys are ignored when creating handlers, so every handler comes from the same
            // factory.
            _sqliteDbHandlersMultiPool = new SqliteDbHandlersMultiPool<T>((s, s1) => createHandleAction(), poolSize);
        }

        /// <summary>
        /// Create DbHandler to execute DB operation, be inherited to do special creation
        /// </summary>
        /// <returns>pooled handler returned</returns>
        public virtual SqliteDbHandlersMultiPool<T>.PooledHandler GetHandler()
        {
            // Fixed keys put all handlers of this pool in one bucket; they must be non-empty to
            // pass the key checks.
            return _sqliteDbHandlersMultiPool.GetHandler("D", "D");
        }

        /// <summary>
        /// Set the pooling state, if disable, close all pooled handlers
        /// </summary>
        public void SetPoolingState(bool enable)
        {
            _sqliteDbHandlersMultiPool.SetPoolingState(enable);
        }
    }

    /// <summary>
    /// Use a double dictionary to maintain variety DB Handler.
    /// </summary>
    public class SqliteDbHandlersMultiPool<T> where T : SqliteDbHandler
    {
        /// <summary>
        /// Returns its handler to the bucket it was taken from when disposed; a second Dispose does
        /// nothing.
        /// </summary>
        public sealed class PooledHandler : IDisposable
        {
            private readonly SqliteDbHandlersMultiPool<T> _sqliteDbHandlersPool;
            private readonly Stack<T> _bucket;
            private T _dbHandler;

            public PooledHandler(SqliteDbHandlersMultiPool<T> sqliteDbHandlersPool, Stack<T> bucket, T dbHandler)
            {
                _dbHandler = dbHandler;
                _sqliteDbHandlersPool = sqliteDbHandlersPool;
                _bucket = bucket;
            }

            public T DbHandler
            {
                get { return _dbHandler; }
            }

            public void Dispose()
            {
                if (_dbHandler != null)
                {
                    _sqliteDbHandlersPool.ReturnHandler(_bucket, _dbHandler);
                    _dbHandler = null;
                }
            }
        }

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly Func<string, string, T> _createHandleAction;
        private readonly Dictionary<string, Dictionary<string, Stack<T>>> _handlersPool = new Dictionary<string, Dictionary<string, Stack<T>>>();
        private readonly int _poolSize;
        private bool _poolEnabled = true;

        /// <summary>
        /// Construct of SqliteDbHandlersPool
        /// </summary>
        /// <param name="createHandleAction">Action to create handler</param>
        /// <param name="poolSize">pooling size</param>
        public SqliteDbHandlersMultiPool(Func<string, string, T> createHandleAction, int poolSize = 5)
        {
            ArgChecker.AssertArgNotNull(createHandleAction, "createHandleAction");
            // poolSize caps how many idle handlers are kept per key pair, not how many can be in
            // use. With 5 and 8 handed out at once, 3 are disposed as they come back.
            if (poolSize < 1)
                throw new ArgumentOutOfRangeException("poolSize", poolSize, "poolSize must be positive number");
            _createHandleAction = createHandleAction;
            _poolSize = poolSize;
        }

        /// <summary>
        /// Create DbHandler to execute DB operation
        /// </summary>
        /// <param name="key1">separate key1</param>
        /// <param name="key2">separate key2</param>
        /// <returns>pooled handler returned</returns>
        public virtual PooledHandler GetHandler(string key1, string key2)
        {
            ArgChecker.AssertArgNotNullOrEmpty(key1, "key1");
            ArgChecker.AssertArgNotNullOrEmpty(key2, "key2");
            var bucket = GetBucket(key1, key2);
            T dbHandler;
            // With pooling off, each call creates a fresh handler that ReturnHandler later
            // disposes instead of keeping.
            if (_poolEnabled)
            {
                lock (_handlersPool)
                {
                    // Count and Pop run under one lock, so two threads never receive the same
                    // handler.
                    if (bucket.Count > 0)
                    {
                        dbHandler = bucket.Pop();
                    }
                    else
                    {
                        _log.DebugFormat("No free DB handler, Create new handler... [{0}] [{1}] [{2}]", typeof(T).Name, key1, key2);
                        // Creation runs inside the lock, so a slow open blocks every other caller
                        // of this pool until it finishes.
                        dbHandler = _createHandleAction(key1, key2);
                    }
                }
            }
            else
            {
                dbHandler = _createHandleAction(key1, key2);
            }
            return new PooledHandler(this, bucket, dbHandler);
        }

        /// <summary>
        /// Set the pooling state, if disable, close all pooled handlers
        /// </summary>
        public void SetPoolingState(bool enable)
        {
            lock (_handlersPool)
            {
                if (_poolEnabled != enable)
                {
                    _poolEnabled = enable;
                    if (!_poolEnabled)
                    {
                        _log.Info("Pooling disabled, release all pooled handlers...");
                        foreach (var bucket in _handlersPool.Values)
                        {
                            foreach (var stack in bucket.Values)
                            {
                                foreach (var dbHandler in stack)
                                {
                                    // Only idle handlers are disposed here; handlers still in use
                                    // are disposed when returned, because pooling is now off.
                                    dbHandler.Dispose();
                                }
                            }
                        }
                        // Dropping the buckets means later calls build new ones from empty.
                        _handlersPool.Clear();
                        // Runs a collection immediately, in line with the aim stated above of
                        // letting go of the database file once pooling is off.
                        GC.Collect();
                    }
                }
            }
        }

        private void ReturnHandler(Stack<T> bucket, T handler)
        {
            // Only open handlers are kept for reuse; closed ones, or any beyond poolSize, are
            // disposed.
            if (_poolEnabled && handler.ConnectionState == ConnectionState.Open && bucket.Count < _poolSize)
            {
                lock (_handlersPool)
                {
                    bucket.Push(handler);
                }
            }
            else
            {
                handler.Dispose();
            }
        }

        private Stack<T> GetBucket(string key1, string key2)
        {
            var bucket = GetOrCreateSubBucket(_handlersPool, key1);
            // Two levels: the first key selects an inner dictionary, the second selects the stack
            // within it.
            return GetOrCreateSubBucket(bucket, key2);
        }

        private TD GetOrCreateSubBucket<TD>(Dictionary<string, TD> bucket, string key) where TD : class, new()
        {
            // The lookup and any insertion run under the pool lock, so each key gets exactly one
            // container.
            TD result;
            lock (_handlersPool)
            {
                result = bucket.GetValue(key);
                if (result == null)
                {
                    bucket[key] = result = new TD();
                }
            }
            return result;
        }
    }
}
