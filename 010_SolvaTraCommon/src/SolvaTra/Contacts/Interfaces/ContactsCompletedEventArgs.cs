using System;
using System.Collections.Generic;
using SolvaTra.Common.Objects;

// ReSharper disable once CheckNamespace
namespace SolvaTra.Contacts.Interfaces
{
    /// <summary>
    /// The result of an asynchronous contacts request: the contacts, or the error (then Contacts is null).
    /// </summary>
    public class GetContactsCompletedEventArgs : EventArgs
    {
        public GetContactsCompletedEventArgs(List<SolvaTraContact> contacts)
        {
            Contacts = contacts;
        }

        public List<SolvaTraContact> Contacts { get; set; }
        public object UserToken { get; set; }
        public Exception Errors { get; set; }
    }

    /// <summary>
    /// The result of an asynchronous contact groups request: the groups, or the error (then Groups is null).
    /// </summary>
    public class GetContactGroupsCompletedEventArgs : EventArgs
    {
        public GetContactGroupsCompletedEventArgs(List<SolvaTraContactsGroup> groups)
        {
            Groups = groups;
        }

        public List<SolvaTraContactsGroup> Groups { get; set; }
        public object UserToken { get; set; }
        public Exception Errors { get; set; }
    }
}
