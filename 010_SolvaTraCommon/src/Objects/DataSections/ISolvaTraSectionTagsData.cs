/*
 * Section data that also carries a settable array of tags.
 */
namespace SolvaTra.Common.Objects.DataSections
{
    public interface ISolvaTraSectionTagsData : ISolvaTraSectionData
    {
        SolvaTraTag[] Tags { get; set; }
    }
}
