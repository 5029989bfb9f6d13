/*
 * Defines the event handler delegates and two contracts: a toolbar that adds, removes, enables and
 * disables buttons by string id and reports clicks through an event, and a search component that
 * reports searches through an event.
 */
namespace SolvaTra.FileBrowser.Interfaces {
    using System;
    using System.Drawing;
    using SolvaTra.FileBrowser.Base;
    
    public delegate void OnButtonClickEventHandler(System.Object sender, OnButtonClickEventArgs e);

    public delegate void OnSearchEventHandler(System.Object sender, OnSearchEventArgs e);


    public interface IToolbar {
        #region Methods

        #region Interface Methods
        /// <summary>
        /// The id given here is the key that RemoveButton, EnableButton and DisableButton take to
        /// find the button.
        /// </summary>
        void AddButton(String caption, String id, String tooltip, Image image);

        void RemoveButton(String id);

        void EnableButton(String id);

        void DisableButton(String id);
        #endregion
        #endregion

        #region Events

        #region Interface Events
        event OnButtonClickEventHandler OnButtonClick;
        #endregion

        #endregion
    }


    public interface ISearch {
        #region Events

        #region Interface Events
        event OnSearchEventHandler OnSearch;
        #endregion

        #endregion
    }
}
