/*
 * Bottom panel of the save dialog. It raises events for name edits, key presses, save, cancel and
 * height changes, and it exposes AdvancedSaveData as an untyped object, matching the
 * advancedSaveData parameter of the save form delegates.
 */
using System.Windows.Forms;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Interfaces.SaveForm
{
    public interface ISaveFormBottomControl
    {
        event System.Action<string> OnDocumentNameChanged;
        event KeyPressEventHandler OnDocumentNameKeyPressed;
        
        event System.Action OnSavePressed;
        event System.Action OnCancelPressed;

        event System.Action<int> OnHeightResized;	
        
        UserControl Control { get; }
        object AdvancedSaveData { get; }

        string DocumentName { get; set; }
        SolvaTraFolder AssociatedFolder { set; }
        SolvaTraFileMetadata AssociatedFile { set; }
        bool EnableSave { set; }

        bool ValidateControl();
        void Initialize(ISolvaTraServiceProvider[] serviceProviders);
        void ShowToolTipOnDocumentName(string toolTipText, DevExpress.Utils.ToolTipLocation toolTipLocation);
    }
}
