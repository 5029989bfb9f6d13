/*
 * Runs LoginProcess.exe as a child process and blocks the caller until it ends, returning its exit
 * code as a DialogResult. A 1x1 borderless form placed off screen is shown modally over the host's
 * owner window. Its Shown handler fills in the arguments and starts the process, and the form
 * closes when the process exits or fails to start. A timer first polls for the login window, then
 * watches it and kills the process if the window stays gone or hidden. StartLoginProcess builds,
 * runs and disposes each instance.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Context;
using SolvaTra.Common.Exceptions;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Win32;
using Timer = System.Windows.Forms.Timer;

namespace SolvaTra.Common.Login
{
    public sealed class LoginProcessStarter : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region Fields

        /// <summary>
        /// Tick interval in milliseconds while searching for the login window; it switches to
        /// KeepAliveInterval once the window is found.
        /// </summary>
        private const int FindWindowInterval = 100;
        private const int KeepAliveInterval = 1000;
        /// <summary>
        /// Serves both as the grace period in milliseconds before killing a process whose window
        /// has vanished and as the off-screen offset in pixels for the hidden dialog.
        /// </summary>
        private const int NotVisibleTimeout = 2000;

        private readonly LoginProcessArguments _arguments;
        private readonly IWin32Window _dialogOwner;
        private readonly Form _hiddenDialog;
        private readonly Timer _timer;
        private Process _process;
        /// <summary>
        /// Stays 0 if no exit code is ever read, so RunLoginProcess then returns (DialogResult)0,
        /// which is DialogResult.None.
        /// </summary>
        private int _exitCode;
        private IntPtr _loginWindowHandle;

        #endregion

        #region Private Constructor

        /// <summary>
        /// Prepares the login wizard for the specified arguments. 
        /// </summary>
        /// <param name="dialogOwner">Represent the dialog owner.</param>
        private LoginProcessStarter(LoginProcessArguments arguments, IWin32Window dialogOwner = null)
        {
            #region Get dialog owner

            // With no owner passed in, the nearest IHostedControl ancestor of the focused or
            // active control supplies its RealOwnerHandle; if none is found the dialog is shown
            // without an owner.
            if (dialogOwner == null)
            {
                IntPtr activeHandle = User32.GetFocus();
                if (!User32.IsHandleFromCurrentProcess(activeHandle))
                {
                    // No currently focussed control. use currently active window
                    activeHandle = User32.GetActiveWindow();
                }
                
                Control activeControl = Control.FromChildHandle(activeHandle);

                while (activeControl != null && !(activeControl is IHostedControl))
                {
                    activeControl = activeControl.Parent;
                }
                
                var hosted = activeControl as IHostedControl;
                if (hosted != null)
                {
                    dialogOwner = new WindowWrapper(hosted.RealOwnerHandle);
                }
            }
            _dialogOwner = dialogOwner;
            
            #endregion

            _arguments = arguments;

            _timer = new Timer
                         {
                             Interval = FindWindowInterval
                         };
            _timer.Tick += OnKeepAliveTick;

            _hiddenDialog = new Form
                                {
                                    Text = "HiddenLoginDialog",
                                    FormBorderStyle = FormBorderStyle.None,
                                    ShowInTaskbar = false,
                                    StartPosition = FormStartPosition.Manual
                                };

            int minTop = Screen.AllScreens.Min((screen) => screen.Bounds.Y);
            int minLeft = Screen.AllScreens.Min((screen) => screen.Bounds.X);
            // Places the dialog 2000 pixels above and to the left of the top-left-most screen
            // edge, so at 1x1 it shows on no monitor.
            _hiddenDialog.Location = new System.Drawing.Point(minLeft - NotVisibleTimeout, minTop - NotVisibleTimeout);
            _hiddenDialog.Size = new System.Drawing.Size(1, 1);

            _hiddenDialog.Shown += OnHiddenDialogShown;
            _hiddenDialog.GotFocus += OnHiddenDialogGotFocus;
        }
        #endregion

        #region Public Methods

        public static DialogResult Login(AccountType accountType, IWin32Window dialogOwner = null)
        {
            return StartLoginProcess(new LoginProcessArguments{AccountType = accountType}, dialogOwner);
        }

        public static DialogResult EditJiveAccount(IJiveServiceProvider provider, IWin32Window dialogOwner = null)
        {
            return StartLoginProcess(new LoginProcessArguments { AccountType = AccountType.Jive, MethodName = LoginProcessMethods.Edit, MethodParam = provider.UniqueId }, dialogOwner);
        }

        public static DialogResult AddJiveAccount(IWin32Window dialogOwner = null, Uri defaultProviderUri = null)
        {
            return StartLoginProcess(new LoginProcessArguments { AccountType = AccountType.Jive, MethodName = LoginProcessMethods.Add, MethodParam = defaultProviderUri == null ? null : defaultProviderUri.ToString() } , dialogOwner);
        }


        public void Dispose()
        {
            _timer.Stop();
            _timer.Dispose();
            _hiddenDialog.Dispose();
            if (_process != null)
            {
                _process.Exited -= OnProcessExit;
                _process.Dispose();
                _process = null;
            }
        }

        #endregion

        #region Private Methods

        private static DialogResult StartLoginProcess(LoginProcessArguments args, IWin32Window dialogOwner = null)
        {
            // We do this operation here and not in the process itself so that for instance, if the user
            // only adds a new account and then cancels the dialog, we will not get into the habbit of fetching
            // the list of all communities and also, we won't have to load much assemblies within the process.
            if (args.AccountType == AccountType.Jive)
            {
                Utilities.JiveCommunitiesImporter.UpdateServerUrlsInCache();
            }

            // Disposing the starter stops the timer and releases the dialog and process whether
            // RunLoginProcess returns or throws.
            using (var starter = new LoginProcessStarter(args, dialogOwner))
            {
                return starter.RunLoginProcess();
            }
        }

        /// <summary>
        /// ShowDialog runs a modal loop until one of the handlers closes the hidden dialog, so
        /// _exitCode holds its final value once it returns.
        /// </summary>
        private DialogResult RunLoginProcess()
        {
            if (_dialogOwner != null)
            {
                _hiddenDialog.ShowDialog(_dialogOwner);
            }
            else
            {
                _hiddenDialog.ShowDialog();
            }

            _log.InfoFormat("Login proces has exited with code {0}", _exitCode);
            
            // Non-negative codes map onto DialogResult, e.g. 1 is OK and 2 is Cancel; -4 means a
            // duplicate account, and any other negative code, such as the -1 set when the exit
            // code cannot be read, is a start failure.
            if (_exitCode >= 0)
                return (DialogResult) _exitCode;
            if (_exitCode == -4)
                throw new DuplicateAccountCreatedException();
            throw new SolvaTraException("Failed to start the login process. Exit code: " + _exitCode);
        }

        /// <summary>
        /// Forms timer ticks run on the dialog's UI thread; any exception is logged and swallowed
        /// so later ticks keep running.
        /// </summary>
        private void OnKeepAliveTick(object sender, EventArgs e)
        {
            try
            {
                if (_process.HasExited)
                {
                    GetExitCodeFromProcess();
                    _hiddenDialog.Close();
                }
                else
                {
                    if (_loginWindowHandle == IntPtr.Zero)
                    {
                        // Looks up the main window of the process's first thread; until one exists
                        // the handle stays zero and polling continues every 100 ms.
                        _loginWindowHandle = Win32Helper.GetThreadMainWindowHandle((uint)_process.Threads[0].Id);
                        if (_loginWindowHandle != IntPtr.Zero)
                        {
                            _log.InfoFormat("Login window handle 0x{0}", _loginWindowHandle.ToString("x"));
                            _timer.Interval = KeepAliveInterval;
                        }
                    }
                    else
                    {
                        var isWindow = User32.IsWindow(_loginWindowHandle);
                        var isWindowVisible = User32.IsWindowVisible(_loginWindowHandle);
                        // Shutdown has two stages. The first tick that finds the window missing or
                        // hidden only moves the interval to 2000 ms. If the window is still
                        // missing 2 seconds later and the process is alive, it is killed. The
                        // following tick then sees HasExited and closes the dialog.
                        if (!isWindow || !isWindowVisible)
                        {
                            if (_timer.Interval != NotVisibleTimeout)
                            {
                                _log.InfoFormat("Login window is not visible anymore, letting the process exit gracefully for another 2 seconds [IsWindow {0} IsWindowVisible {1}]", isWindow, isWindowVisible);
                                _timer.Interval = NotVisibleTimeout;
                            }
                            else
                            {
                                if (!_process.HasExited)
                                {
                                    _log.InfoFormat("Killing process since window is not visible anymore [IsWindow {0} IsWindowVisible {1}]", isWindow, isWindowVisible);
                                    _process.Kill();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error in timer tick", ex);
            }
        }

        /// <summary>
        /// The dialog's handle exists only once it is shown, so the arguments are completed here:
        /// the hidden dialog's owner window, or the dialog itself when it has none, this process's
        /// id, its file major version, and the UI culture's LCID.
        /// </summary>
        private void OnHiddenDialogShown(object sender, EventArgs eventArgs)
        {
            try
            {
                IntPtr parent = User32.GetWindow(_hiddenDialog.Handle, GW.OWNER);
                var currentProcess = Process.GetCurrentProcess();

                // Set arguments
                _arguments.ParentWindowHandle = parent == IntPtr.Zero ? _hiddenDialog.Handle : parent;
                _arguments.ParentProcessId = currentProcess.Id;
                _arguments.ParentProcessVersion = currentProcess.MainModule.FileVersionInfo.FileMajorPart.ToString(CultureInfo.InvariantCulture);
                _arguments.LCID = CultureInfo.CurrentUICulture.LCID;

                // Launch the process
                _process = Process.Start(
                    Utilities.CommonUtils.ConvertToFullPath("LoginProcess.exe"),
                    _arguments.ToArguments());

                // With SynchronizingObject set to the dialog, Exited is raised on the UI thread;
                // the HasExited check afterwards covers a process that ended before the handler
                // was attached.
                _process.EnableRaisingEvents = true;
                _process.SynchronizingObject = _hiddenDialog;
                _process.Exited += OnProcessExit;
                if (_process.HasExited)
                {
                    GetExitCodeFromProcess();
                    _hiddenDialog.Close();
                }

                _timer.Start();
            }
            catch (Exception ex)
            {
                // A start failure closes the dialog without setting _exitCode.
                _log.Error("Failed to start login process", ex);
                _hiddenDialog.Close();
            }
        }

        private void OnHiddenDialogGotFocus(object sender, EventArgs eventArgs)
        {
            // Keeps the off-screen dialog from holding focus by bringing the login window to the
            // front.
            _log.Warn("Hidden dialog got focused. Focusing on login window handle instead...");
            User32.SetForegroundWindow(_loginWindowHandle);
        }

        private void OnProcessExit(object sender, EventArgs e)
        {
            // Exited may arrive after Dispose has released the dialog; this check skips reading
            // the code and closing a disposed form.
            if (!_hiddenDialog.IsDisposed)
            {
                GetExitCodeFromProcess();
                SolvaTraContext.Context.InvokeFormAsync(_hiddenDialog.Close);
            }
        }

        private void GetExitCodeFromProcess()
        {
            try
            {
                // ExitCode throws when it cannot be read; that case falls back to -1, which
                // RunLoginProcess reports as a SolvaTraException.
                _exitCode = _process.ExitCode;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get exit code for login process. using -1 as error code.", ex);
                _exitCode = -1;
            }
        }
        #endregion
    }
}
