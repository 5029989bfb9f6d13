/*
 * A list item control. SetData fills it from an object and a service provider and returns a bool,
 * and OnItemClick is a settable click callback.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SolvaTra.Common.Interfaces;

namespace SolvaTra.Common.Objects.DataSections
{
    public interface IListItem
    {
        int BorderSize { get; set; }
        Size PictureSize { get; set; }
        Control Control { get; }
        Action<ISolvaTraObject> OnItemClick { get; set; }
        bool SetData(ISolvaTraObject obj, ISolvaTraServiceProvider serviceProvider);
    }
}
