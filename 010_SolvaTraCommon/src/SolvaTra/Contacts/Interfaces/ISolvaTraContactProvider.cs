/*
 * Declares a contact source that returns contacts, optionally per group, and contact groups,
 * either synchronously or through Async calls whose completion is reported on the matching events.
 */
using System;
using System.Collections.Generic;
using SolvaTra.Common;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;

// ReSharper disable once CheckNamespace
namespace SolvaTra.Contacts.Interfaces
{
    /// <summary>
    /// Handler signatures for the completion events; both GetContactsAsync overloads share
    /// GetContactsCompleted.
    /// </summary>
    public delegate void GetContactsCompletedEventHandler(object sender, GetContactsCompletedEventArgs e);
    public delegate void GetContactGroupsCompletedEventHandler(object sender, GetContactGroupsCompletedEventArgs e);

    public interface ISolvaTraContactProvider
    {
        List<SolvaTraContact> GetContacts();
        List<SolvaTraContact> GetContacts(SolvaTraContactsGroup group);
        void GetContactsAsync(object userToken);
        void GetContactsAsync(SolvaTraContactsGroup group, object userToken);
        List<SolvaTraContactsGroup> GetContactGroups();
        void GetContactGroupsAsync(object userToken);
        String ProviderName { get; }

        event GetContactsCompletedEventHandler GetContactsCompleted;
        event GetContactGroupsCompletedEventHandler GetContactGroupsCompleted;
        
    }
}
