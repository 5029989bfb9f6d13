using System.Collections.Generic;
using SolvaTra.Common.Interfaces;

namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// A workspace (site, space) of a provider; Children holds the workspaces under it.
    /// </summary>
    public class SolvaTraWorkspace : ISolvaTraNodeObject
    {
        public SolvaTraWorkspace()
        {
            this.Children = new List<SolvaTraWorkspace>();
        }

        public SolvaTraWorkspace(ISolvaTraServiceProvider provider)
            : this()
        {
            this.ServiceProvider = provider;
        }

        public string UniqueId { get; set; }
        public string Name { get; set; }
        public string Uri { get; set; }
        public List<SolvaTraWorkspace> Children { get; set; }
        public ISolvaTraServiceProvider ServiceProvider { get; set; }

        // Lower-case names used by the Google Sites provider for the site name and its root.
        public string name
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        public object syncRoot { get; set; }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
