/*
 * Builds the provider's file-browser dialogs and related UI pieces; each call constructs new
 * controls and forms, so no instance is shared between dialogs. The open and save forms combine a
 * folder tree from GetFolderTreeControl with a searchable file list set up the same way, and the
 * save form adds an advanced bottom control. The attach form is a plain open form, while the login
 * dialog, product logo and custom settings control are returned as null.
 */
using System.Drawing;
using System.Windows.Forms;
using SolvaTra.Common.Config;
using SolvaTra.Common.Controls;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Interfaces.FileBrowser;
using SolvaTra.Common.Interfaces.OpenForm;
using SolvaTra.Common.Interfaces.SaveForm;
using SolvaTra.FileBrowser.OpenSaveForms.FileList;
using SolvaTra.FileBrowser.OpenSaveForms.FolderTree;
using SolvaTra.FileBrowser.OpenSaveForms.OpenForms;
using SolvaTra.FileBrowser.OpenSaveForms.SaveForms;
using SolvaTra.FileBrowser.OpenSaveForms.SaveForms.BottomControls;

namespace Solvatra.Providers.ServiceProviders.VelnoDor.UIManager
{
    public class VelnoDorGlobalUIManager : IGlobalUIManager
    {
        public IOpenForm GetAttachForm()
        {
            return GetOpenForm();
        }

        public IOpenForm GetOpenForm()
        {
            IFolderTreeControl tree = GetFolderTreeControl();
            // The file list allows selecting several files, blocks renaming and keeps column
            // widths fixed rather than auto-sizing them; the save form below uses the same
            // settings.
            var fileList = new FileListViewWithSearchControl {MultiSelect = true, CanRenameFiles = false , AutoResizeColumns = ColumnHeaderAutoResizeStyle.None};
            var openForm = new PannelsOpenForm(tree, fileList);

            return openForm;
        }

        public ISaveForm GetSaveForm()
        {
            IFolderTreeControl tree = GetFolderTreeControl();
            var fileList = new FileListViewWithSearchControl { MultiSelect = true, CanRenameFiles = false, AutoResizeColumns = ColumnHeaderAutoResizeStyle.None };
            var bottomControl = new SaveFormBottomAdvancedControl();
            var saveForm = new PannelsSaveForm(tree, fileList, bottomControl);

            return saveForm;
        }

        public ILoginDialog GetLoginDialog()
        {
            return null;
        }

        public Image GetProductLogo()
        {
            return null;
        }

        public Form GetPopUpHideHelpForm()
        {
            // The help form takes the product display name from global configuration at the time
            // it is built.
            var hideForm = new PopUpHideHelpForm(ConfigManager.GlobalConfiguration.ProductDisplayName);
            return hideForm;
        }

        public ICustomSettingsControl GetCustomSettingsControl()
        {
            return null;
        }

        public IFolderTreeControl GetFolderTreeControl()
        {
            return new ContainerTreeWithRefreshControl();
        }
    }
}
