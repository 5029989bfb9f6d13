using System;
using System.Collections.Generic;
using SolvaTra.Common.Interfaces;

namespace SolvaTra.Common.Events
{
    /// <summary>
    /// Event args used with the event that is fired before a file search
    /// </summary>
    public class BeforeFileSearchEventArgs : EventArgs
    {
        public List<ISolvaTraServiceProvider> ServiceProviders { get; private set; }

        public BeforeFileSearchEventArgs(ISolvaTraServiceProvider[] serviceProviders)
        {
            // Copies the array into a new list, so handlers can add or remove providers without
            // touching the caller's array. A null array gives an empty list.
            ServiceProviders = new List<ISolvaTraServiceProvider>();
            if (serviceProviders != null)
            {
                ServiceProviders.AddRange(serviceProviders);
            }
        }
    }
}
