using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SolvaTra.Common.Cache;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Context
{
    /// <summary>
    /// you can control our Addin with this instance 
    /// </summary>
    public abstract class SolvaTraContext
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Dictionary<Type, object> _eventHolders = new Dictionary<Type, object>();

        private static SolvaTraContext _context;

        private OfficeApplication _officeApplication;

        private SynchronizationContext _synchronizationContext;

        private Thread _mainThread;

        private Dictionary<string, ComponentBase> _components;

        /// <summary>
        /// The context is a process-wide singleton. It is assigned once through Context, and
        /// reading it before that throws.
        /// </summary>
        protected SolvaTraContext()
        {
            GlobalCache = new GlobalCache();
        }
 
        public abstract IEnumerable<AccountType> SupportedAccountTypes { get; }

        #region Public Properties

        internal static ILog Log
        {
            get { return _log; }
        }

        public static SolvaTraContext Context
        {
            get
            {
                // An early read fails loudly here instead of returning null and crashing later.
                if (_context == null)
                {
                    throw new InvalidOperationException("The SolvaTraContext was not initialized");
                }

                return _context;
            }
            set
            {
                // A second assignment is rejected, so the singleton and its captured main thread
                // cannot be swapped out.
                if (_context != null)
                {
                    throw new InvalidProgramException("Attempt to init solvatra context second time");
                }

                _context = value;
            }
        }

        /// <summary>True once the host has set the process's context.</summary>
        public static bool IsInitialized
        {
            get { return _context != null; }
        }

        public virtual object HostApplication { get; set; }

        public int OfficeVersion
        {
            get
            {
                // This throws a NullReferenceException if OfficeFullVersion has not been set.
                // Example: a version of 15.0.4569 gives 15.
                return OfficeFullVersion.Major;
            }
        }

        public Version OfficeFullVersion { get; set; }   

        public OfficeColorTheme ColorTheme { get; set; }

        public GlobalCache GlobalCache { get; private set; }
   
        public bool IsOutlook
        {
            get { return _officeApplication == OfficeApplication.Outlook; }
        }

        public OfficeApplication OfficeApplication
        {
            get { return _officeApplication; }
            set { _officeApplication = value; }
        }

        public SolvaTraApplicationEnum SolvatraApplication
        {
            get
            {
                switch (OfficeApplication)
                {
                    case OfficeApplication.Word:
                        {
                            return SolvaTraApplicationEnum.Word;
                        }
                    case OfficeApplication.Excel:
                        {
                            return SolvaTraApplicationEnum.Excel;
                        }
                    case OfficeApplication.PowerPoint:
                        {
                            return SolvaTraApplicationEnum.PowerPoint;
                        }
                    case OfficeApplication.Outlook:
                        {
                            return SolvaTraApplicationEnum.Outlook;
                        }
                    default:
                        // This throws for any Office application outside the four that are mapped.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public bool NewVersionAvailable { get; set; }

        public IBrandingManager BrandingManager { get; set; }

        public DiskImageCacheManager ImageCacheManager { get; set; }

        public IProviderManager ProvidersManager { get; set; }

        public Dictionary<string, ComponentBase> Components
        {
            get
            {
                return _components;
            }
            set
            {
                // Components can be set only once. Later writes throw, though the dictionary's
                // contents can still change.
                if (_components != null)
                {
                    throw new InvalidProgramException("Components has already been set");
                }
                _components = value;
            }
        }

        public virtual AnalyticsState AnalyticsState
        {
            get
            {
                AnalyticsState result = AnalyticsState.None;
                
                // This is a bit-flag result, so derived classes can OR in further states.
                if (ProvidersManager != null && !ProvidersManager.IsEmpty)
                {
                    result |= AnalyticsState.JiveAccount;
                }

                return result;
            }
        }
        #endregion

        #region Static methods

        /// <summary>
        /// These helpers read _context directly and fail with a NullReferenceException if the
        /// context was never assigned. Example: version 11 counts as 2003, 14 as 2010, 15 as 2013
        /// and 16 as 2016.
        /// </summary>
        public static bool Is2003()
        {
            return _context.OfficeVersion <= 11;
        }

        public static bool IsBefore2010()
        {
            return _context.OfficeVersion < 14;
        }

        public static bool Is2010OrAbove()
        {
            return _context.OfficeVersion >= 14;
        }

        public static bool Is2013OrAbove()
        {
            return _context.OfficeVersion >= 15;
        }

        public static bool Is2016OrAbove()
        {
            return _context.OfficeVersion >= 16;
        }

        #endregion

        /// <summary>
        /// This must run on the UI thread, because it records the current thread as the main thread
        /// that all marshalling later targets.
        /// </summary>
        public void InitSynchronizationContext()
        {
            // If the current thread is not running in a synchronization context, initialize it.
            // By initializing WindowsFormsSynchronizationContext we are properly capturing the Outlook winforms synchronization context.
            // This is here because SolvaTra is loaded by different factories (Outlook's deferred, add-in loading and by Office addin loading).
            // All of which execute on distinct threads and do not produce the same synchronization context.
            // An alternative is to call this one time - in the addinstartup; which is executed by Outlook core on startup.
            // However then background-threaded events need to capture the sync context to support ui operations. 
            if (SynchronizationContext.Current == null)
            {
                // Creating and disposing a Form installs a WindowsFormsSynchronizationContext on
                // this thread as a side effect.
                using (new Form()) { }
            } 

            _synchronizationContext = SynchronizationContext.Current;
            _mainThread = Thread.CurrentThread;

            // Not install a new synchronization context by default.
            WindowsFormsSynchronizationContext.AutoInstall = false;
        }

        public void ValidateMainThread()
        {
            if (!IsMainThread())
                throw new InvalidOperationException("Validation main thread call failed, not main thread.");
        }

        /// <summary>
        /// This throws until InitSynchronizationContext has run, so calls made before
        /// initialization are caught.
        /// </summary>
        public bool IsMainThread()
        {
            if (_synchronizationContext == null)
            {
                throw new InvalidProgramException("Sync context is not initialized");
            }

            return _mainThread == Thread.CurrentThread;
        }

        public EventHolder<T> GetEventHolder<T>() where T : SolvaTraContextEventArgs
        {
            Type eventType = typeof(T);

            object holderObj;
            // The lookup runs under the lock too, so it never reads the Dictionary while another
            // thread is adding to it, and no two holders are created for one type.
            lock (_eventHolders)
            {
                if (!_eventHolders.TryGetValue(eventType, out holderObj))
                {
                    holderObj = new EventHolder<T>();
                    _eventHolders.Add(eventType, holderObj);
                }
            }

            return (EventHolder<T>)holderObj;
        }

        /// <summary>
        /// Invokes the event with the given arguments on the main thread.
        /// </summary>
        /// <typeparam name="T">The type of the solvatraevent args.</typeparam>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The args.</param>
        public void Invoke<T>(object sender, T args) where T : SolvaTraContextEventArgs
        {
            // Send blocks the caller until the handlers finish on the main thread. Calling it from
            // the main thread itself would deadlock, so that case is invoked directly.
            if (!IsMainThread())
            {
                // The caller's log context is passed along, so log lines on the UI thread keep the
                // caller's log scope, with "#" marking the thread hop.
                _synchronizationContext.Send(InvokeEventWithNdc<T>, Tuple.Create(sender, args, NDC.Current));
            }
            else
            {
                InvokeEvent(sender, args);
            }
        }

        /// <summary>
        /// Raises the event on the main thread (or on the calling thread when onMainThread is
        /// false); async posts it without waiting for the handlers.
        /// </summary>
        public void Invoke<T>(object sender, T args, bool onMainThread, bool async) where T : SolvaTraContextEventArgs
        {
            if (!onMainThread)
            {
                InvokeEvent(sender, args);
            }
            else if (async)
            {
                InvokeAsync(sender, args);
            }
            else
            {
                Invoke(sender, args);
            }
        }

        /// <summary>
        /// Posts the event AND the args to the main thread.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void InvokeAsync<T>(object sender, T args) where T : SolvaTraContextEventArgs
        {
            // This always posts, even from the main thread, so the handlers run later and never
            // inline.
            _synchronizationContext.Post(InvokeEventWithNdc<T>, Tuple.Create(sender, args, NDC.Current));
        }

        /// <summary>
        /// Posts the event on the main thread with the given args after the given delay time
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        /// <param name="delay"></param>
        public void InvokeAsync<T>(object sender, T args, int delay) where T : SolvaTraContextEventArgs
        {
            // After the delay, Invoke is called through the static Context, not this instance.
            InvokeFormAsync(() => Context.Invoke(sender, args), delay);
        }
        
        /// <summary>
        /// Invokes the action on the main thread.
        /// </summary>
        /// <param name="action">The action.</param>
        public void InvokeForm(Action action)
        {
            ArgChecker.AssertArgNotNull(action, "action");

            if(!IsMainThread())
            {
               _synchronizationContext.Send(InvokeActionSafeWithNdc, Tuple.Create(action, NDC.Current));
            }
            else
            {
                InvokeActionSafe(action);
            }
        }

        /// <summary>
        /// Posts action on the main thread
        /// </summary>
        /// <param name="action"></param>
        public void InvokeFormAsync(Action action)
        {
            InvokeFormAsync(action, 0);
        }

        /// <summary>
        /// Posts action to the main thread after the specifed delay
        /// </summary>
        /// <param name="action"></param>
        /// <param name="delay"></param>
        public void InvokeFormAsync(Action action, int delay)
        {
            ArgChecker.AssertArgNotNull(action, "action");

            // A delay of zero or less posts right away. A positive delay is in milliseconds and
            // waits on DelayHandler before posting.
            if (delay > 0)
            {
                DelayHandler.InvokeInDelay(_log, TimeSpan.FromMilliseconds(delay),
                    () => _synchronizationContext.Post(InvokeActionSafeWithNdc, Tuple.Create(action, NDC.Current))
                    );
            }
            else
            {
                _synchronizationContext.Post(InvokeActionSafeWithNdc, Tuple.Create(action, NDC.Current));
            }
        }

        public virtual Guid GetContactChangeGuid(IntPtr explorerId)
        {
            return Guid.Empty;
        }

        public virtual Contact GetCurrentContact(IntPtr explorerId)
        {
            return null;
        }

        #region private and internal

        private void InvokeEventWithNdc<T>(object state) where T : SolvaTraContextEventArgs
        {
            Tuple<object, T, string> tuple = (Tuple<object, T, string>)state;
            using (NDC.Push(tuple.Item3 + "#"))
            {
                InvokeEvent(tuple.Item1, tuple.Item2);
            }
        }

        /// <summary>
        /// Exceptions are caught and logged, so a failure in dispatch never reaches the
        /// synchronization context or the thread that sent the event.
        /// </summary>
        private void InvokeEvent<T>(object sender, T args) where T : SolvaTraContextEventArgs
        {
            try
            {
                _log.DebugFormat("Invoke event... [{0}] [{1}]",
                    sender != null ? sender.GetType().Name : "NULL", args);
                
                GetEventHolder<T>().InvokeEvent(sender, args);
            }
            catch (Exception ex)
            {
                _log.ErrorFormatEx("Exception in invoke event [{0}]", ex, new StackTrace());
            }
        }

        private static void InvokeActionSafeWithNdc(object state)
        {
            Tuple<Action, string> tuple = (Tuple<Action, string>)state;
            using (NDC.Push(tuple.Item2 + "#"))
            {
                try
                {
                    tuple.Item1();
                }
                catch (Exception ex)
                {
                    _log.ErrorFormatEx("Exception in action invoke [{0}]", ex, new StackTrace());
                }
            }
        }

        /// <summary>
        /// This is used only on the main thread, so there is no log context to restore.
        /// </summary>
        private static void InvokeActionSafe(object state)
        {
            try
            {
                ((Action)state)();
            }
            catch (Exception ex)
            {
                _log.ErrorFormatEx("Exception in action invoke [{0}]", ex, new StackTrace());
            }
        }
        #endregion
    }    
}
