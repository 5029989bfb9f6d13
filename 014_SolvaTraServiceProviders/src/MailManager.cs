using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using SolvaTra.Common.Objects;

namespace SolvaTra.Utilities
{
    /// <summary>
    /// Tells collaborators by mail that a file was shared with them. The SMTP server is the one the
    /// application's configuration names (system.net/mailSettings); the credential signs in to it.
    /// </summary>
    public class MailManager
    {
        private readonly NetworkCredential credential;

        public MailManager(NetworkCredential credential)
        {
            this.credential = credential;
        }

        public void Send(SolvaTraFileMetadata file, List<SolvaTraCollaborator> changes, string userName, SolvaTraMailSettings settings)
        {
            IEnumerable<SolvaTraCollaborator> recipients = changes.Where(c => c.Status != DataStatusChange.Deleted);
            if (settings.Options == SolvaTraMailOptions.MailToNewOnly)
                recipients = recipients.Where(c => c.Status == DataStatusChange.Added);
            using (var client = new SmtpClient { Credentials = credential })
            {
                foreach (SolvaTraCollaborator collaborator in recipients)
                {
                    string to = collaborator.Contact.Emails[0].Address;
                    client.Send(new MailMessage(userName, to, userName + " shared \"" + file.Name + "\" with you",
                        userName + " gave you " + collaborator.Permissions + " access to \"" + file.Name + "\":" + System.Environment.NewLine + (file.AlternateUrl ?? file.UniqueId)));
                }
            }
        }
    }
}
