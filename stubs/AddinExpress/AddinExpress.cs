// Stand-in for Add-in Express (AddinExpress.MSO, .XL, .WD, .PP): the add-in framework the Office
// host loads. The module base class connects to a host program (the example host plays Office),
// turns the host's document events into module events, and holds ribbon and command-bar control
// objects with their properties and click events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace AddinExpress.MSO
{
    public enum ADXMsoButtonState { adxMsoButtonUp = 0, adxMsoButtonDown = -1 }
    public enum OfficeColorScheme { Unknown = 0, Blue = 1, Silver = 2, Black = 3, Colorful = 4, White = 5, DarkGray = 6 }

    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
    }

    public class ADXCancelEventArgs : EventArgs { public bool Cancel { get; set; } }

    public class ADXHostBeforeActionEventArgs : ADXCancelEventArgs
    {
        public ADXHostBeforeActionEventArgs(object hostObject) { HostObject = hostObject; }
        public object HostObject { get; private set; }
    }

    public class ADXHostBeforeSaveEventArgs : ADXHostBeforeActionEventArgs
    {
        public ADXHostBeforeSaveEventArgs(object hostObject, bool saveAsUI) : base(hostObject) { SaveAsUI = saveAsUI; }
        public bool SaveAsUI { get; private set; }
    }

    public class ADXSendMessageEventArgs : EventArgs
    {
        public ADXSendMessageEventArgs(int message) { Message = message; }
        public int Message { get; private set; }
    }

    public class ADXProtectedViewWindowEventArgs : ADXCancelEventArgs { public object Window { get; set; } }
    public class ADXWordProtectedViewWindowBeforeEditEventArgs : ADXProtectedViewWindowEventArgs { }
    public class ADXWordProtectedViewWindowBeforeCloseEventArgs : ADXProtectedViewWindowEventArgs { }
    public class ADXExcelProtectedViewWindowBeforeEditEventArgs : ADXProtectedViewWindowEventArgs { }
    public class ADXExcelProtectedViewWindowBeforeCloseEventArgs : ADXProtectedViewWindowEventArgs { }
    public class ADXPowerPointProtectedViewWindowBeforeEditEventArgs : ADXProtectedViewWindowEventArgs { }
    public class ADXPowerPointProtectedViewWindowBeforeCloseEventArgs : ADXProtectedViewWindowEventArgs { }

    public delegate void ADXSendMessage_EventHandler(object sender, ADXSendMessageEventArgs e);
    public delegate void ADXHostBeforeSave_EventHandler(object sender, ADXHostBeforeSaveEventArgs e);
    public delegate void ADXHostBeforeAction_EventHandler(object sender, ADXHostBeforeActionEventArgs e);
    public delegate void ADXHostActiveObject_EventHandler(object sender, object hostObj);
    public delegate void ADXHostWindow_EventHandler(object sender, object hostObj, object window);
    public delegate void ADXColorSchemeChanged_EventHandler(object sender, OfficeColorScheme theme);
    public delegate void ADXClick_EventHandler(object sender);
    public delegate void ADXCancel_EventHandler(object sender, ADXCancelEventArgs e);
    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
    public delegate void ADXRibbonCommandOnAction_EventHandler(object sender, IRibbonControl control, bool pressed, ADXCancelEventArgs e);
    public delegate void ADXRibbonGalleryOnAction_EventHandler(object sender, IRibbonControl control, string selectedId, int selectedIndex);
    public delegate void ADXProtectedView_EventHandler<T>(object sender, T e);

    public class ADXErrorEventArgs : EventArgs
    {
        public ADXErrorEventArgs(Exception error) { ADXError = error; }
        public Exception ADXError { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void ADXError_EventHandler(object sender, ADXErrorEventArgs e);

    /// <summary>
    /// The add-in module. Office connects it to a host (OnConnection), tells it that start-up is
    /// complete (OnStartupComplete) and that it shuts down (OnBeginShutdown); in between the
    /// host's document events reach the module's events.
    /// </summary>
    public class ADXAddinModule : Component
    {
        private readonly Queue<int> messages = new Queue<int>();
        public object HostApplication { get; private set; }
        public OfficeColorScheme OfficeColorScheme { get; private set; } = OfficeColorScheme.Colorful;
        public string AddinName { get; set; }
        /// <summary>The module the host loaded last; its handlers' errors are reported to it.</summary>
        internal static ADXAddinModule Current { get; private set; }
        /// <summary>An add-in handler threw; unless it is handled here, the error is shown and Office goes on.</summary>
        public event ADXError_EventHandler OnError;

        public event EventHandler AddinInitialize;
        public event EventHandler AddinStartupComplete;
        public event EventHandler AddinBeginShutdown;
        public event ADXSendMessage_EventHandler OnSendMessage;
        public event ADXColorSchemeChanged_EventHandler OfficeColorSchemeChanged;
        public event ADXHostActiveObject_EventHandler DocumentOpen;
        public event ADXHostWindow_EventHandler WindowActivate;
        /// <summary>Word and Excel: before a document is saved, cancellable.</summary>
        public event ADXHostBeforeSave_EventHandler HostBeforeSave;
        /// <summary>Word and Excel: before a document is closed, cancellable.</summary>
        public event ADXHostBeforeAction_EventHandler HostBeforeClose;
        /// <summary>PowerPoint: before a presentation is saved, cancellable.</summary>
        public event ADXHostBeforeAction_EventHandler PresentationBeforeSave;
        /// <summary>PowerPoint: before a presentation is closed.</summary>
        public event ADXHostActiveObject_EventHandler PresentationBeforeClose;
        public event ADXProtectedView_EventHandler<ADXWordProtectedViewWindowBeforeEditEventArgs> WordProtectedViewWindowBeforeEdit;
        public event ADXProtectedView_EventHandler<ADXWordProtectedViewWindowBeforeCloseEventArgs> WordProtectedViewWindowBeforeClose;
        public event ADXProtectedView_EventHandler<ADXExcelProtectedViewWindowBeforeEditEventArgs> ExcelProtectedViewWindowBeforeEdit;
        public event ADXProtectedView_EventHandler<ADXExcelProtectedViewWindowBeforeCloseEventArgs> ExcelProtectedViewWindowBeforeClose;
        public event ADXProtectedView_EventHandler<ADXPowerPointProtectedViewWindowBeforeEditEventArgs> PowerPointProtectedViewWindowBeforeEdit;
        public event ADXProtectedView_EventHandler<ADXPowerPointProtectedViewWindowBeforeCloseEventArgs> PowerPointProtectedViewWindowBeforeClose;

        /// <summary>The host loads the add-in: the module joins the host's events and initializes.</summary>
        public void OnConnection(object application)
        {
            HostApplication = application;
            Current = this;
            var host = application as HostApplicationBase;
            if (host != null)
            {
                bool powerPoint = application is Microsoft.Office.Interop.PowerPoint._Application;
                host.DocumentOpened += doc => Raise(DocumentOpen, doc);
                host.BuiltInCommand += RaiseBuiltInCommand;
                host.DocumentActivated += doc => Guard(() => { var h = WindowActivate; if (h != null) h(this, doc, null); });
                host.DocumentBeforeSave += (doc, saveAsUI) =>
                {
                    if (powerPoint) { var a = new ADXHostBeforeActionEventArgs(doc); Guard(() => { var p = PresentationBeforeSave; if (p != null) p(this, a); }); return a.Cancel; }
                    var e = new ADXHostBeforeSaveEventArgs(doc, saveAsUI);
                    Guard(() => { var h = HostBeforeSave; if (h != null) h(this, e); });
                    return e.Cancel;
                };
                host.DocumentBeforeClose += doc =>
                {
                    if (powerPoint) { Raise(PresentationBeforeClose, doc); return false; }
                    var e = new ADXHostBeforeActionEventArgs(doc);
                    Guard(() => { var h = HostBeforeClose; if (h != null) h(this, e); });
                    return e.Cancel;
                };
            }
            var init = AddinInitialize;
            if (init != null) init(this, EventArgs.Empty);
        }

        public void OnStartupComplete() { var h = AddinStartupComplete; if (h != null) h(this, EventArgs.Empty); }
        public void OnBeginShutdown() { var h = AddinBeginShutdown; if (h != null) h(this, EventArgs.Empty); }

        /// <summary>Office changed its colour scheme.</summary>
        public void ChangeColorScheme(OfficeColorScheme scheme)
        {
            OfficeColorScheme = scheme;
            var h = OfficeColorSchemeChanged; if (h != null) h(this, scheme);
        }

        /// <summary>Posts a message to the module; it arrives (OnSendMessage) when the host's queue runs.</summary>
        public void SendMessage(int message) { lock (messages) messages.Enqueue(message); }

        /// <summary>The host's message loop: delivers the posted messages.</summary>
        public void ProcessMessages()
        {
            while (true)
            {
                int message;
                lock (messages) { if (messages.Count == 0) return; message = messages.Dequeue(); }
                Guard(() => { var h = OnSendMessage; if (h != null) h(this, new ADXSendMessageEventArgs(message)); });
            }
        }

        /// <summary>
        /// Office is about to run a built-in command: a ribbon host (Office 2007 and later) raises
        /// the module's ribbon command of that idMso, a command-bar host its built-in control of that
        /// id. True when the add-in cancelled the command.
        /// </summary>
        private bool RaiseBuiltInCommand(string idMso, int id)
        {
            bool ribbon = double.Parse(((HostApplicationBase)HostApplication).Version, System.Globalization.CultureInfo.InvariantCulture) >= 12;
            bool cancel = false;
            if (ribbon) foreach (var command in Components<ADXRibbonCommand>()) { if (command.IdMso == idMso) cancel |= command.RaiseAction(); }
            else foreach (var control in Components<ADXCommandBarBuiltInControl>()) { if (control.Id == id) cancel |= control.RaiseAction(); }
            return cancel;
        }

        /// <summary>The components of this type that the module's designer declares.</summary>
        private IEnumerable<T> Components<T>() where T : class
        {
            foreach (var field in GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
            {
                var component = field.GetValue(this) as T;
                if (component != null) yield return component;
            }
        }

        private void Raise(ADXHostActiveObject_EventHandler handler, object doc) { Guard(() => { if (handler != null) handler(this, doc); }); }

        /// <summary>
        /// Runs an add-in handler as Add-in Express does: what it throws does not reach Office. The
        /// module's OnError hears it; unless handled there, the error is shown and the host goes on.
        /// </summary>
        internal static void Guard(Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception ex)
            {
                ADXAddinModule module = Current;
                var e = new ADXErrorEventArgs(ex);
                var h = module == null ? null : module.OnError;
                if (h != null) h(module, e);
                if (e.Handled) return;
                Console.Error.WriteLine("Add-in error: " + ex);
                MessageBox.Show(ex.Message, module == null ? null : module.AddinName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The module's ribbon control with this id (Office calls the add-in's ribbon by the ids
        /// of the controls the module's designer declares).
        /// </summary>
        public ADXRibbonCustomControl FindRibbonControl(string id)
        {
            return Components<ADXRibbonCustomControl>().FirstOrDefault(control => control.Id == id);
        }
    }

    /// <summary>Word application events (DocumentChange is raised when the active document changes).</summary>
    public class ADXWordAppEvents : Component
    {
        public event EventHandler DocumentChange;
        public void RaiseDocumentChange() { var h = DocumentChange; if (h != null) h(this, EventArgs.Empty); }
    }

    #region Ribbon

    public class ADXRibbonCustomControl : Component, IRibbonControl
    {
        public string Id { get; set; }
        public object Context { get; set; }
        public string Caption { get; set; }
        public string ScreenTip { get; set; }
        public string Description { get; set; }
        public string KeyTip { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public ImageList ImageList { get; set; }
        public int Image { get; set; } = -1;
        public ADXRibbonCustomControl AsRibbon { get { return this; } }
        public ADXRibbonControls Controls { get; } = new ADXRibbonControls();
    }

    public class ADXRibbonControls : List<ADXRibbonCustomControl> { }

    public class ADXRibbonTab : ADXRibbonCustomControl { }
    public class ADXRibbonGroup : ADXRibbonCustomControl { }
    public class ADXRibbonLabel : ADXRibbonCustomControl { }
    public class ADXRibbonItem : ADXRibbonCustomControl { }

    public class ADXRibbonComboBox : ADXRibbonCustomControl
    {
        public string Text { get; set; } = string.Empty;
    }

    public class ADXRibbonButton : ADXRibbonCustomControl
    {
        public bool ToggleButton { get; set; }
        public bool Pressed { get; set; }
        public event ADXRibbonOnAction_EventHandler OnClick;
        /// <summary>The user clicks the button (a toggle button flips its pressed state first).</summary>
        public void PerformClick()
        {
            if (!Enabled) return;
            if (ToggleButton) Pressed = !Pressed;
            ADXAddinModule.Guard(() => { var h = OnClick; if (h != null) h(this, this, Pressed); });
        }
    }

    public class ADXRibbonMenu : ADXRibbonCustomControl
    {
        public event ADXRibbonGalleryOnAction_EventHandler OnAction;
        /// <summary>The user picks the item at this index of the menu.</summary>
        public void PerformAction(int index)
        {
            if (!Enabled) return;
            ADXAddinModule.Guard(() => { var h = OnAction; if (h != null) h(this, this, index < Controls.Count ? Controls[index].Id : null, index); });
        }
    }

    public class ADXRibbonGallery : ADXRibbonCustomControl
    {
        public List<ADXRibbonItem> Items { get; } = new List<ADXRibbonItem>();
        public event ADXRibbonGalleryOnAction_EventHandler OnClick;
        /// <summary>The user picks a gallery item.</summary>
        public void PerformClick(ADXRibbonItem item)
        {
            if (!Enabled || !Items.Contains(item)) return;
            ADXAddinModule.Guard(() => { var h = OnClick; if (h != null) h(this, this, item.Id, Items.IndexOf(item)); });
        }
    }

    /// <summary>A built-in Office command (such as Save) the add-in hears before Office runs it.</summary>
    public class ADXRibbonCommand : ADXRibbonCustomControl
    {
        public string IdMso { get; set; }
        public event ADXRibbonCommandOnAction_EventHandler OnAction;
        /// <summary>Office is about to run the command; true when the add-in cancelled it.</summary>
        public bool RaiseAction()
        {
            var e = new ADXCancelEventArgs();
            ADXAddinModule.Guard(() => { var h = OnAction; if (h != null) h(this, this, false, e); });
            return e.Cancel;
        }
    }

    #endregion

    #region Command bars

    public class ADXBaseControlCollection : CollectionBase
    {
        public ADXCommandBarControl this[int index] { get { return (ADXCommandBarControl)List[index]; } }
        public ADXCommandBarControl Add(ADXCommandBarControl control) { List.Add(control); return control; }
    }

    public class ADXCommandBarControl : Component
    {
        public string Caption { get; set; }
        public string Tag { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public bool BeginGroup { get; set; }
        public int Id { get; set; } = 1;
        public ADXCommandBarPopup AsPopup { get { return this as ADXCommandBarPopup; } }
    }

    public class ADXCommandBarButton : ADXCommandBarControl
    {
        public string TooltipText { get; set; }
        public ImageList ImageList { get; set; }
        public int Image { get; set; } = -1;
        public Color ImageTransparentColor { get; set; }
        public ADXMsoButtonState State { get; set; }
        public event ADXClick_EventHandler Click;
        /// <summary>The user clicks the button.</summary>
        public void PerformClick()
        {
            if (!Enabled) return;
            ADXAddinModule.Guard(() => { var h = Click; if (h != null) h(this); });
        }
    }

    /// <summary>A built-in command-bar control (such as Save) the add-in hears before Office runs it.</summary>
    public class ADXCommandBarBuiltInControl : ADXCommandBarControl
    {
        public event ADXCancel_EventHandler ActionEx;
        public bool RaiseAction()
        {
            var e = new ADXCancelEventArgs();
            ADXAddinModule.Guard(() => { var h = ActionEx; if (h != null) h(this, e); });
            return e.Cancel;
        }
    }

    public class ADXCommandBarPopup : ADXCommandBarControl
    {
        public ADXBaseControlCollection Controls { get; } = new ADXBaseControlCollection();
    }

    public class ADXCommandBar : Component
    {
        public string CommandBarName { get; set; }
        public bool Visible { get; set; } = true;
        /// <summary>True when the host shows command bars (Office 2003 style hosts); ribbon hosts do not.</summary>
        public bool IsConnected { get; set; }
        public ADXBaseControlCollection Controls { get; } = new ADXBaseControlCollection();
    }

    public class ADXMainMenu : ADXCommandBar { }
    public class ADXContextMenu : ADXCommandBar { }

    #endregion
}

namespace AddinExpress.XL
{
    public delegate void ADXBeforeTaskPaneShowEventHandler(object sender, ADXBeforeTaskPaneShowEventArgs e);
    public class ADXBeforeTaskPaneShowEventArgs : EventArgs { }

    /// <summary>An Excel task pane form; the host shows it (RaiseBeforeShow first).</summary>
    public class ADXExcelTaskPane : Form
    {
        public object ExcelAppObj { get; set; }
        public event ADXBeforeTaskPaneShowEventHandler ADXBeforeTaskPaneShow;
        public void RaiseBeforeShow() { var h = ADXBeforeTaskPaneShow; if (h != null) h(this, new ADXBeforeTaskPaneShowEventArgs()); }
    }

    public class ADXExcelTaskPanesCollectionItem
    {
        public Type TaskPaneClassType { get; set; }
        public ADXExcelTaskPane TaskPaneInstance { get; internal set; }
    }

    /// <summary>
    /// The module's Excel task panes: each time a workbook window is activated every pane is
    /// created (first time), told it is about to show, and shown.
    /// </summary>
    public class ADXExcelTaskPanesManager : System.ComponentModel.Component
    {
        private AddinExpress.MSO.ADXAddinModule module;
        public System.Collections.Generic.List<ADXExcelTaskPanesCollectionItem> Items { get; } = new System.Collections.Generic.List<ADXExcelTaskPanesCollectionItem>();
        public AddinExpress.MSO.ADXAddinModule AddinModule
        {
            get { return module; }
            set { module = value; module.WindowActivate += (sender, doc, window) => ShowPanes(); }
        }

        private void ShowPanes()
        {
            if (!(module.HostApplication is Microsoft.Office.Interop.Excel._Application)) return;
            foreach (var item in Items)
            {
                if (item.TaskPaneInstance == null) item.TaskPaneInstance = (ADXExcelTaskPane)Activator.CreateInstance(item.TaskPaneClassType);
                item.TaskPaneInstance.ExcelAppObj = module.HostApplication;
                item.TaskPaneInstance.RaiseBeforeShow();
                item.TaskPaneInstance.Show();
            }
        }
    }
}

namespace AddinExpress.WD
{
    public delegate void ADXBeforeTaskPaneShowEventHandler(object sender, ADXBeforeTaskPaneShowEventArgs e);
    public class ADXBeforeTaskPaneShowEventArgs : EventArgs { }

    public class ADXWordTaskPane : Form
    {
        public object WordAppObj { get; set; }
        public event ADXBeforeTaskPaneShowEventHandler ADXBeforeTaskPaneShow;
        public void RaiseBeforeShow() { var h = ADXBeforeTaskPaneShow; if (h != null) h(this, new ADXBeforeTaskPaneShowEventArgs()); }
    }

    public class ADXWordTaskPanesCollectionItem
    {
        public Type TaskPaneClassType { get; set; }
        public ADXWordTaskPane TaskPaneInstance { get; internal set; }
    }

    /// <summary>The module's Word task panes, shown as the Excel ones are when a document window is activated.</summary>
    public class ADXWordTaskPanesManager : System.ComponentModel.Component
    {
        private AddinExpress.MSO.ADXAddinModule module;
        public System.Collections.Generic.List<ADXWordTaskPanesCollectionItem> Items { get; } = new System.Collections.Generic.List<ADXWordTaskPanesCollectionItem>();
        public AddinExpress.MSO.ADXAddinModule AddinModule
        {
            get { return module; }
            set { module = value; module.WindowActivate += (sender, doc, window) => ShowPanes(); }
        }

        private void ShowPanes()
        {
            if (!(module.HostApplication is Microsoft.Office.Interop.Word._Application)) return;
            foreach (var item in Items)
            {
                if (item.TaskPaneInstance == null) item.TaskPaneInstance = (ADXWordTaskPane)Activator.CreateInstance(item.TaskPaneClassType);
                item.TaskPaneInstance.WordAppObj = module.HostApplication;
                item.TaskPaneInstance.RaiseBeforeShow();
                item.TaskPaneInstance.Show();
            }
        }
    }
}

namespace AddinExpress.PP
{
    public enum ADXPowerPointTaskPanePosition { Left = 0, Top = 1, Right = 2, Bottom = 3, Floating = 4, Unknown = 5, RightSide = 6 }

    public class ADXPowerPointTaskPane : Form { }

    /// <summary>The module's registration of a PowerPoint task pane; the pane is created when first shown.</summary>
    public class ADXPowerPointTaskPanesCollectionItem : System.ComponentModel.Component
    {
        public Type TaskPaneClassType { get; set; }
        public ADXPowerPointTaskPanePosition Position { get; set; }
        public ADXPowerPointTaskPane TaskPaneInstance { get; private set; }
        public void ShowTaskPane()
        {
            if (TaskPaneInstance == null && TaskPaneClassType != null) TaskPaneInstance = (ADXPowerPointTaskPane)Activator.CreateInstance(TaskPaneClassType);
            if (TaskPaneInstance != null) TaskPaneInstance.Show();
        }
    }
}

namespace AddinExpress.Extensions
{
    /// <summary>Holds the framework's extension methods; the add-in imports the namespace and calls none of them.</summary>
    public static class ADXExtensions { }
}
