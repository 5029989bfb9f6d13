/*
 * Section data with a Load method taking file metadata, a CurrentMetadata getter and a settable
 * title.
 */
namespace SolvaTra.Common.Objects.DataSections
{
    public interface ISolvaTraSectionData
    {
        SolvaTraFileMetadata CurrentMetadata { get; }

        void Load(SolvaTraFileMetadata metadata);

        string Title { get; set; }
    }
}
