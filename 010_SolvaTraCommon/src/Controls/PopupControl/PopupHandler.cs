/*
 * Shows a user control inside a Popup drop-down in two ways. The overloads fill in defaults and
 * end in a blocking call that pumps messages until the popup hides, then cleans up.
 * ShowInPopupWithBug returns right after Show and cleans up when the popup's Closed event fires.
 * In both, the control can close its own popup by raising OnClosePopup, and the popup can also
 * close when focus is lost.
 */
using System;
using System.Windows.Forms;
using SolvaTra.Common.Utilities;
using System.Runtime.CompilerServices;

namespace SolvaTra.Common.Controls.PopupControl
{
    public static class PopupHandler
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShowInPopup(IPopupControl control, Control parentControl, System.Drawing.Point location)
        {
            // Passes through the next overload, which adds closeOnFocusLost and disposeOnClose,
            // both true.
            ShowInPopup(control, parentControl, location, ToolStripDropDownDirection.Default);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShowInPopup(IPopupControl control, Control parentControl, System.Drawing.Point location, ToolStripDropDownDirection direction)
        {
            ShowInPopup(control, parentControl, location, direction, true, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShowInPopup(IPopupControl control, Control parentControl, System.Drawing.Point location, ToolStripDropDownDirection direction, bool closeOnFocusLost, bool disposeOnClose)
        {
            ArgChecker.AssertArgNotNull(control, "control");
            ArgChecker.AssertArgNotNull(parentControl, "parentControl");
            ArgChecker.AssertArgNotNull(location, "location");

            try
            {

                using (var popup = new Popup(control.ControlToPopup))
                {
                    // Handling popup close action
                    var closePopup = new Action(() => { if (!popup.IsDisposed) { try { popup.Close(); } catch (ObjectDisposedException) { } } });
                    // The action checks IsDisposed and catches ObjectDisposedException because
                    // several sources (this event and both LostFocus handlers) may call it,
                    // possibly after the using block has disposed the popup.
                    control.OnClosePopup += closePopup;

                    if (closeOnFocusLost)
                    {
                        // Handling focus lost events to close popup
                        popup.LostFocus += (sender, args) => closePopup();
                        control.ControlToPopup.LostFocus += (sender, args) => closePopup();                        
                    }

                    popup.Show(parentControl, location, direction);

                    // Blocks the caller but keeps processing window messages so the popup stays
                    // interactive; any close path that hides the popup ends the loop.
                    while (popup.Visible)
                    {
                        Application.DoEvents();
                    }
                }
            }
            finally
            {
                // Runs even if Show throws, so the hosted control is disposed whenever
                // disposeOnClose is true; the Popup itself is disposed by the using block.
                if (disposeOnClose)
                    control.ControlToPopup.Dispose();
            }


        }

        /// <summary>
        /// This section stands here because a strange behavior of multiple popup. A workaround.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShowInPopupWithBug(IPopupControl control, Control parentControl, System.Drawing.Point location, ToolStripDropDownDirection direction, bool closeOnFocusLost, bool disposeOnClose)
        {
            ArgChecker.AssertArgNotNull(control, "control");
            ArgChecker.AssertArgNotNull(parentControl, "parentControl");
            ArgChecker.AssertArgNotNull(location, "location");

            var popup = new Popup(control.ControlToPopup);
            // Handling popup close action
            var closePopup = new Action(() => { if (!popup.IsDisposed) { try { popup.Close(); } catch (ObjectDisposedException) { } } });
            control.OnClosePopup += closePopup;

            if (closeOnFocusLost)
            {
                // Handling focus lost events to close popup
                popup.LostFocus += (sender, args) => closePopup();
                control.ControlToPopup.LostFocus += (sender, args) => closePopup();
            }

            // This method returns right after Show, so cleanup waits for the popup to close: first
            // the hosted control if requested, then the popup.
            popup.Closed += (o, eventArgs) =>
            {
                if (disposeOnClose)
                    control.ControlToPopup.Dispose();
                popup.Dispose();
            };
                
            popup.Show(parentControl, location, direction);
        }

        #region Nested type: IPopupControl

        public interface IPopupControl
        {
            /// <summary>
            /// Raised by the hosted control to ask for its popup to close.
            /// </summary>
            event Action OnClosePopup;
            UserControl ControlToPopup { get; }
        }

        #endregion
    }
}
