using System;
using System.Linq;

namespace SolvaTra.Common.Win32
{
    /// <summary>
    /// Vertical and horizontal commands share values, so the scroll bar being addressed decides the
    /// meaning. Enum.ToString on a shared value may return either name.
    /// </summary>
    public enum SB : uint
    {
        // Scroolbars
        /// <summary>
        /// Scrolls one line up.
        /// </summary>
        LINEUP = 0,
        /// <summary>
        /// Scrolls one line left.
        /// </summary>
        LINELEFT = 0,
        /// <summary>
        /// Scrolls one line down.
        /// </summary>
        LINEDOWN = 1,
        /// <summary>
        /// Scrolls one line right.
        /// </summary>
        LINERIGHT = 1,
        /// <summary>
        /// Scrolls one page up.
        /// </summary>
        PAGEUP = 2,
        /// <summary>
        /// Scrolls one page left.
        /// <para>Not documented. Use with caution and test thoroughly.</para>
        /// </summary>
        PAGELEFT = 2,
        /// <summary>
        /// Scrolls one page down.
        /// </summary>
        PAGEDOWN = 3,
        /// <summary>
        /// Scrolls one page right.
        /// <para>Not documented. Use with caution and test thoroughly.</para>
        /// </summary>
        PAGERIGHT = 3,
        /// <summary>
        /// The user has dragged the scroll box (thumb) and released the mouse button. 
        /// The HIWORD indicates the position of the scroll box at the end of the drag operation.
        /// </summary>
        THUMBPOSITION = 4,
        /// <summary>
        /// The user is dragging the scroll box. 
        /// This message is sent repeatedly until the user releases the mouse button. 
        /// The HIWORD indicates the position that the scroll box has been dragged to.
        /// </summary>
        THUMBTRACK = 5,
        /// <summary>
        /// Scrolls to the upper left.
        /// </summary>
        TOP = 6,
        /// <summary>
        /// Scrolls to the upper left.
        /// </summary>
        LEFT = 6,
        /// <summary>
        /// Scrolls to the lower right.
        /// </summary>
        BOTTOM = 7,
        /// <summary>
        /// Scrolls to the lower right.
        /// </summary>
        RIGHT = 7,
        /// <summary>
        /// Ends scroll.
        /// </summary>
        ENDSCROLL = 8
    }

    /// <summary>
    /// Only the first four show commands are listed. Values are passed straight to the native call,
    /// so the numbers must not be changed.
    /// </summary>
    public enum ShowWindowCommands : int
    {
        Hide = 0,
        Normal = 1,
        Minimized = 2,
        Maximized = 3,
    }
	
	/// <summary>
	/// MoreData (234) means the supplied buffer was too small. Callers are expected to grow the
	/// buffer and call again rather than treat it as a failure.
	/// </summary>
	public enum SystemErrorCodes : int
	{
		Success = 0,
		InvalidFunction = 1,
		FileNotFound = 2,
		MoreData = 234
	}


    /// <summary>
    /// Selects how a number is packed into two bytes. With iscFAR, a raw value of 0x3123 means a
    /// shift of 3 applied to 0x123, so 0x123 &lt;&lt; 3 = 0x918.
    /// </summary>
    public enum IntScheme : int
    {
        /// <summary>
        /// whole number is stored as a short unsigned integer by using two bytes.
        /// </summary>
        iscSHORT = 0,
        /// <summary>
        /// Two integers are stored in a short unsigned integer in a 4-bit/12-bit fashion, with the four most significant bits representing a left-shift value within a range of 0 to 15,
        /// and the twelve least significant bits representing the coordinate before shifting.
        /// If the integer is smaller than 4095, use the iscShort constant instead.
        /// </summary>
        iscFAR = 1,
    }

    /// <summary>
    /// SimpleBeep is all bits set (0xFFFFFFFF), which is why the underlying type is uint. OK is
    /// zero, so combining it with an icon leaves the icon value unchanged.
    /// </summary>
    public enum MB : uint
    {
        SimpleBeep = 0xFFFFFFFF,
        IconAsterisk = 0x00000040,
        IconWarning = 0x00000030,
        IconError = 0x00000010,
        IconQuestion = 0x00000020,
        OK = 0x0,
    }

    /// <summary>
    /// Down and Toggled are independent bits. A held key that is also toggled reports 3, so test
    /// each bit with a mask rather than comparing for equality.
    /// </summary>
    [Flags]
    public enum KeyStates
    {
        None = 0,
        Down = 1,
        Toggled = 2
    }

    /// <summary>
    /// Flags may be combined. Values are passed as the print flags of a print message, so their bit
    /// positions must stay fixed.
    /// </summary>
    [Flags]
    public enum PRF : int
    {
        /// <summary>
        /// Draws the window only if it is visible.
        /// </summary>
        CHECKVISIBLE = 0x00000001,

        /// <summary>
        /// Draws the nonclient area of the window.
        /// </summary>
        NONCLIENT = 0x00000002,

        /// <summary>
        /// Draws the client area of the window.
        /// </summary>
        CLIENT = 0x00000004,

        /// <summary>
        /// Erases the background of the window before drawing it.
        /// </summary>
        ERASEBKGND = 0x00000008,

        /// <summary>
        /// Draws all visible child windows.
        /// </summary>
        CHILDREN = 0x00000010,

        /// <summary>
        /// Draws all owned windows.
        /// </summary>
        OWNED = 0x00000020,

        /// <summary>
        /// Combination of the nonclient, client and children flags.
        /// </summary>
        COMBINED_PRINTFLAGS = 0x00000016
    }

    /// <summary>
    /// These constants specify the value of the hkey parameter.
    /// </summary>
    public enum RegHkey : uint
    {
        /// <summary>
        /// Predefined handle for the HKEY_LOCAL_MACHINE key.
        /// </summary>
        LocalMachine = 0x80000002u,

        /// <summary>
        /// Predefined handle for the HKEY_CURRENT_USER key.
        /// </summary>
        CurrentUser = 0x80000001u
    }

    /// <summary>
    /// Options used when creating new keys.
    /// </summary>
    [Flags]
    public enum RegOption
    {
        /// <summary>
        /// This key is not volatile; this is the default.
        /// The information is stored in a file and is preserved when the system is restarted.
        /// The RegSaveKey function saves keys that are not volatile.
        /// </summary>
        NonVolatile = 0x0000,

        /// <summary>
        /// All keys created by the function are volatile.
        /// The information is stored in memory and is not preserved when the corresponding registry hive is unloaded.
        /// For HKEY_LOCAL_MACHINE, this occurs only when the system initiates a full shutdown. For registry keys loaded by the RegLoadKey function, this occurs when the corresponding RegUnLoadKey is performed.
        /// The RegSaveKey function does not save volatile keys.
        /// </summary>
        Volatile = 0x0001,

        /// <summary>
        /// This key is a symbolic link.
        /// </summary>
        CreateLink = 0x0002,

        /// <summary>
        /// Opens the key with backup and restore privileges.
        /// </summary>
        BackupRestore = 0x0004,

        /// <summary>
        /// Opens the symbolic link itself rather than its target.
        /// </summary>
        OpenLink = 0x0008
    }

    // http://msdn.microsoft.com/en-us/library/windows/desktop/ms632613
    [Flags]
    public enum SetWinEventHookParameter : int
    {
        /// <summary>
        /// An in-context hook runs inside the process that raised the event. Its procedure
        /// therefore has to live in a module that can be loaded there.
        /// </summary>
        WINEVENT_INCONTEXT = 4,  // Events are synchronously delivered to the hook procedure from within the context of the thread that triggered the event
        WINEVENT_OUTOFCONTEXT = 0, // Events are asynchronously delivered to the hook procedure in the context of the thread that registered the hook
        /// <summary>
        /// The skip flags only filter which events arrive. They can be combined with either context
        /// mode, for example 0 | 2 = 2.
        /// </summary>
        WINEVENT_SKIPOWNPROCESS = 2, // Do not receive events that are triggered from threads in the current process
        WINEVENT_SKIPOWNTHREAD = 1 // Do not receive events that are triggered from the thread that is registering for the event
    }

    /// <summary>
    /// PROTECTED_DACL uses the top bit (0x80000000), so the base type must be uint. Protected and
    /// unprotected flags for the same list are not meant to be combined.
    /// </summary>
    [Flags]
    internal enum SECURITY_INFORMATION : uint
    {
        OWNER_SECURITY_INFORMATION = (0x00000001),
        GROUP_SECURITY_INFORMATION = (0x00000002),
        DACL_SECURITY_INFORMATION = (0x00000004),
        SACL_SECURITY_INFORMATION = (0x00000008),
        LABEL_SECURITY_INFORMATION = (0x00000010),
        UNPROTECTED_SACL_SECURITY_INFORMATION = (0x10000000),
        UNPROTECTED_DACL_SECURITY_INFORMATION = (0x20000000),
        PROTECTED_SACL_SECURITY_INFORMATION = (0x40000000),
        PROTECTED_DACL_SECURITY_INFORMATION = (0x80000000),
    }

    /// <summary>
    /// Values start at 1, so default(Persistance), which is 0, is not a named member. Always set a
    /// value explicitly before passing a credential.
    /// </summary>
    internal enum Persistance : uint
    {
        CredPersistSession = 1,
        CredPersistLocalMachine = 2,
        CredPersistEnterprise = 3
    }
}
