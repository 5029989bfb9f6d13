/*
 * A panel control that SetData fills from section data and a service provider, with a settable
 * group icon.
 */
using System.Drawing;
using System.Windows.Forms;
using SolvaTra.Common.Interfaces;

namespace SolvaTra.Common.Objects.DataSections
{
    public interface ISolvaTraSectionPanel
    {
        bool SetData(ISolvaTraSectionData sectionData, ISolvaTraServiceProvider solvaTraServiceProvider);
        Image GroupIcon { get; set; }
        UserControl Control { get; }
    }
}
