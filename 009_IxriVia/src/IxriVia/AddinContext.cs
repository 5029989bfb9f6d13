using System.Collections.Generic;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Context;

namespace IxriVia
{
    /// <summary>
    /// The add-in's SolvaTra context: it keeps document-storage accounts, and runs UI work on the
    /// Office thread that started the add-in.
    /// </summary>
    internal sealed class AddinContext : SolvaTraContext
    {
        public override IEnumerable<AccountType> SupportedAccountTypes
        {
            get { return new[] { AccountType.Jive }; }
        }
    }
}
