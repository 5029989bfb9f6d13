/*
 * The three Office host applications: Word is 0, Excel 1, PowerPoint 2.
 */
namespace SolvaTra.Common.Interfaces
{
    public enum OfficeApplicationType
    {
        Word, Excel, PowerPoint
    }
}
