/*
 * Values start at 1, so the default value 0 has no name; DontSend equals MailToNone.
 */
using System.Windows.Forms;

namespace SolvaTra.Common.Objects
{
    public enum SolvaTraMailOptions
    {
        MailToNone=1,
        MailToNewOnly,
        MailToNewAndUpdated,
        MailToAll,
        DontSend = MailToNone,
    }
}
