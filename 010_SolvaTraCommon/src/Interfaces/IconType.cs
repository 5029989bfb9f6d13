/*
 * Icon kinds, all named with a 32x32 suffix; Discussion_32x32 is 0.
 */
namespace SolvaTra.Common.Interfaces
{
    public enum IconType
    {
        Discussion_32x32, Task_32x32, File_32x32, Video_32x32, Poll_32x32, Blog_32x32
    }
}
