/*
 * Open dialog contract: Initialize takes providers and allowed file types, and ShowDialog runs the
 * form. OnOpenPressed maps the chosen metadata to a SolvaTraFile, the type FileOpened returns, and
 * the form is IDisposable.
 */
using System;
using System.Windows.Forms;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Interfaces.OpenForm
{
    public interface IOpenForm : IDisposable
    {
        event OpenPressedEventHandler OnOpenPressed;

        Form OpenForm { get; }
        SolvaTraFile FileOpened { get; }

        DialogResult ShowDialog();

        void Initialize(ISolvaTraServiceProvider[] serviceProviders, OfficeFileType[] supportedFileTypes);
    }

    public delegate SolvaTraFile OpenPressedEventHandler(SolvaTraFileMetadata fileToOpen);
}
