/*
 * Checks that the Google icons manager picks one image for each kind of object: files by type and
 * conversion state, folders by kind, workspaces, providers, and null. Each image's Tag holds its
 * resource name, which the assertions compare. It also checks that adding the same folder's image
 * twice stores it only once, and that the lookup by file name maps an upper-case .PPTX extension.
 */
using System.Linq;
using System.Windows.Forms;
using IconsManager;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using Xunit;

namespace SolvaTra.Tests
{
    public class IconsManagerTests
    {
        [Fact]
        public void GoogleIconsManager_GivesImagesForFilesFoldersWorkspacesAndProviders()
        {
            var icons = new SolvaTraGoogleIconsManager();
            // Only IconsManager is answered with the manager, and every other member gets the
            // string Google Docs.
            var provider = Fake.Of<ISolvaTraServiceProvider>(m => m == "get_IconsManager" ? icons : (object)"Google Docs");
            var inbox = new SolvaTraFolder(provider);
            inbox.Attributes[SolvaTraFolderAttributeNames.Kind] = SolvaTraFolderKind.INBOX;
            var cabinet = new SolvaTraFolder(provider);
            cabinet.Attributes[SolvaTraFolderAttributeNames.Kind] = "Cabinet";
            var objects = new ISolvaTraObject[]
            {
                new SolvaTraFileMetadata(provider) { FileType = OfficeFileType.Word2007 },
                new SolvaTraFileMetadata(provider) { FileType = OfficeFileType.Excel97, IsConverted = true },
                inbox, cabinet, new SolvaTraWorkspace(provider), provider, null
            };

            // Unconverted and converted files get different images for the same family, and the
            // null entry gives a null image through ?..
            Assert.Equal(new[] { "UnconvertedDOC.jpg", "ConvertedXLS.jpg", "folder.png", "fileCabinet.ico", "home2.png", "GoogleDocs.jpg", null },
                icons.GetImage(objects).Select(image => (string)image?.Tag));
            using (var list = new ImageList())
            {
                Assert.Equal("folder.png", icons.AddImageToImageList(inbox, list));
                // The second add returns the same key without adding a second image, as Single
                // confirms.
                Assert.Equal("folder.png", icons.AddImageToImageList(inbox, list));
                Assert.Single(list.Images);
            }
            Assert.Equal("UnconvertedPPT.jpg", SolvaTraIconsManager.GetIconForFileName("Deck.PPTX").Tag);
        }
    }
}
