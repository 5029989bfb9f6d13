/*
 * Applies a file's pending collaborator changes to its Google Docs access-control list, then
 * returns metadata read back from the server. The change list taken from the metadata drives one
 * loop, with one action per collaborator. Added collaborators get a new ACL entry, modified ones
 * get their entry rewritten, and deleted ones have their entry removed. Each action goes through
 * the documentsRequest service inside its own retry loop for transient server errors. An optional
 * notification mail then goes out over the same change list, and the result is reread by unique
 * id, so callers see the server's state rather than the object they passed in.
 */
using System;
using System.Linq;
using System.Net;
using System.Xml;
using Google.GData.AccessControl;
using Google.GData.Client;
using Google.GData.Documents;
using NLog;
using SolvaTra.Common.Objects;
using SolvaTra.CredentialManagement;
using SolvaTra.Utilities;

namespace SolvaTra.ServiceProviders
{
    /// <summary>
    /// Google Documents service provider.
    /// </summary>
    public partial class GoogleDocsServiceProvider : AbstractServiceProvider
    {
        /// <summary>
        /// Updates a file metadata.
        /// </summary>
        /// <param name="fileMetadata"> The file metadata to be updated. </param>
        /// <param name="notificationOptions"> The notification mail settings. </param>
        /// <returns> An SolvaTraFileMetadata object. </returns>
        public override SolvaTraFileMetadata UpdateFileMetadata(SolvaTraFileMetadata fileMetadata, SolvaTraMailSettings notificationOptions)
        {
            Logger.Debug("UpdateFileMetadata() started.");
            AssertArgNotNull(fileMetadata, "fileMetadata");
            Logger.Debug("UpdateFileMetadata() for file: " + fileMetadata.UniqueId);
            try
            {
                Logger.Debug("Getting collaborator list");
                // This same list is handed to the mail manager at the end, so the mail describes
                // exactly the changes this loop tried to apply.
                var collaboratorsChangeList = fileMetadata.GetCollaboratorsChangeList();
                Logger.Debug("After getting collaborator list");

                string email = string.Empty;
                string accessId = string.Empty;
                string scope;
                string resourceId;
                // Of the two parts, only scope is used below, as the path segment of every
                // per-user ACL link.
                SplitUrl(fileMetadata.UniqueId, out resourceId, out scope);

                OfficeFileType officeFileType = GetMetadataFileType(fileMetadata);

                // Only the three office types set these labels; any other type keeps the initial
                // values. The labels feed only the debug output below.
                switch (officeFileType)
                {
                    case OfficeFileType.Document:
                        email = "document";
                        accessId = "document%3A";
                        break;
                    case OfficeFileType.Spreadsheet:
                        email = "spreadsheet";
                        accessId = "spreadsheet%3A";
                        break;
                    case OfficeFileType.Presentation:
                        email = "presentation";
                        accessId = "presentation%3A";
                        break;
                }

                var deleteLink = "https://www.google.com/a/feeds/acl/2.0/default/"
                                 + email;
                Logger.Debug("Email: " + email);
                Logger.Debug("Access Id: " + accessId);
                Logger.Debug("Delete Link: " + deleteLink);

                foreach (SolvaTraCollaborator collaborator in collaboratorsChangeList)
                {
                    Logger.Debug("Inside foreach loop");
                    // Starts as reader, so a permission value matching none of the cases below
                    // still yields a valid ACL role.
                    string role = "reader";
                    switch (collaborator.Permissions)
                    {
                        case SolvaTraPremissions.Read:
                            role = "reader";
                            break;
                        case SolvaTraPremissions.Write:
                            role = "writer";
                            break;
                        case SolvaTraPremissions.Owner:
                            role = "owner";
                            break;
                    }

                    Logger.Debug("Role: " + role);
                    Logger.Debug("Status: " + collaborator.Status);

                    // The per-user ACL address has the form .../default/{scope}/user/{first
                    // email}. Modify and delete both target it, and the add path uses it as the
                    // edit link. Every collaborator contact is assumed to have at least one email,
                    // since Emails[0] is indexed directly.
                    var aclLink = string.Format("https://www.google.com/a/feeds/acl/2.0/default/{0}", scope)
                                  + "/user/"
                                  + collaborator.Contact.Emails[0].Address;

                    Logger.Debug("ACL link: " + aclLink);

                    // An Added collaborator whose first email matches the first author's first
                    // email is not sent here. The else branch's switch has no Added case, so no
                    // request is made for them. The file's first author must also have at least
                    // one email.
                    if (collaborator.Status == DataStatusChange.Added && collaborator.Contact.Emails[0].Address != fileMetadata.Authors[0].Emails[0].Address)
                    {
                        // A fresh entry has no server-side id yet, so the id is composed from the
                        // scope alone.
                        AclEntry entry = new AclEntry
                        {
                            Id = new AtomId(string.Format("document%3A{0}", scope))
                        };

                        // The access-rule category marks this Atom entry as an ACL rule rather
                        // than a document entry.
                        var categoryAcl = new AtomCategory("http://schemas.google.com/acl/2007#accessRule", new AtomUri("http://schemas.google.com/acl/2007#accessRule"));
                        entry.Categories.Add(categoryAcl);

                        entry.Role = new AclRole(role);

                        // A user-type scope whose value is the email grants the role to that
                        // single account.
                        AclScope aclScope = new AclScope();
                        aclScope.Type = "user";
                        aclScope.Value = collaborator.Contact.Emails[0].Address;
                        entry.Scope = aclScope;

                        // The Update call sends the entry to its EditUri, so this per-user link is
                        // where the request goes.
                        entry.EditUri = new AtomUri(aclLink);

                        // The counter runs down from MaxRetryCount and leaves at the first
                        // non-retry or at zero. With a starting count of 3, attempts happen at 3,
                        // 2, 1 and 0, which is at most four calls.
                        for (int retryCount = MaxRetryCount; ; retryCount--)
                        {
                            bool retry = false;
                            Logger.Debug("Retrycount: " + retryCount);
                            try
                            {
                                Logger.Debug("Updating ACL...");
                                AclEntry returnEntry = this.documentsRequest.Service.Update<AclEntry>(entry);
                                // In this branch an empty reply counts as a failure and triggers
                                // another attempt. The Modified branch below only logs it.
                                if (returnEntry == null)
                                {
                                    Logger.Debug("No entry returned, retrying.");
                                    retry = true;
                                }
                                else
                                {
                                    Logger.Debug("ACL updated");
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Debug("Updating a ACL failed. " + ex);
                                // The error text is matched on ex.ToString(), which includes inner
                                // exceptions. Only 408, 504, internal-server-error and
                                // service-unavailable responses are retried. Any other error, or
                                // any error on the last attempt, goes to HandleException.
                                if (retryCount == 0
                                    || !(ex.ToString().Contains("The remote server returned an error: (408)") || ex.ToString().Contains("The remote server returned an error: (504)") ||
                                         ex.ToString().Contains("Internal Server Error") || ex.ToString().Contains("Service Unavailable")))
                                {
                                    HandleException(ex);
                                }
                                else
                                {
                                    retry = true;
                                }
                            }

                            // Stops after a success, after an error that was handed off, or once
                            // the count reaches zero even if retry was requested.
                            if (!retry || retryCount <= 0)
                            {
                                break;
                            }

                            Logger.Debug("Retrying...");
                        }

                        Logger.Debug("Ownership update finished.");
                    }
                    else
                    {
                        // Statuses other than Modified and Deleted, including an Added author,
                        // match no case and are skipped.
                        switch (collaborator.Status)
                        {
                            case DataStatusChange.Modified:
                                // Unlike the add path, the id is the existing per-user ACL link,
                                // which identifies the rule being replaced.
                                var entry = new AclEntry
                                    {
                                        Id = new AtomId(aclLink)
                                    };

                                var category = new AtomCategory("http://schemas.google.com/acl/2007#accessRule", new AtomUri("http://schemas.google.com/acl/2007#accessRule"));
                                entry.Categories.Add(category);

                                entry.Role = new AclRole(role);

                                var aclScope = new AclScope();
                                aclScope.Type = "user";
                                aclScope.Value = collaborator.Contact.Emails[0].Address;
                                entry.Scope = aclScope;

                                // A wildcard etag makes the update apply whatever version of the
                                // rule the server currently holds, instead of failing on a version
                                // mismatch.
                                entry.Etag = "*";
                                entry.EditUri = new AtomUri(aclLink);
                                // Same countdown and transient-error rules as the add path, except
                                // that a null reply ends the loop without a retry.
                                for (int retryCount = MaxRetryCount; ; retryCount--)
                                {
                                    bool retry = false;
                                    Logger.Debug("Retrycount: " + retryCount);
                                    try
                                    {
                                        Logger.Debug("Updating ACL...");
                                        var returnEntry = this.documentsRequest.Service.Update<AclEntry>(entry);
                                        if (returnEntry == null)
                                        {
                                            Logger.Debug("No entry returned.");
                                        }
                                        else
                                        {
                                            Logger.Debug("ACL updated");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Debug("Updating a ACL failed. " + ex);
                                        if (retryCount == 0
                                            || !(ex.ToString().Contains("The remote server returned an error: (408)") || ex.ToString().Contains("The remote server returned an error: (504)")
                                                 || ex.ToString().Contains("Internal Server Error") || ex.ToString().Contains("Service Unavailable")))
                                        {
                                            HandleException(ex);
                                        }
                                        else
                                        {
                                            retry = true;
                                        }
                                    }

                                    if (!retry || retryCount <= 0)
                                    {
                                        break;
                                    }

                                    Logger.Debug("Retrying...");
                                }

                                Logger.Debug("ACL update finished.");
                                break;
                            case DataStatusChange.Deleted:
                                // Removal targets the per-user link directly, so no entry object
                                // is built. Success is simply the absence of an exception.
                                for (int retryCount = MaxRetryCount; ; retryCount--)
                                {
                                    bool retry = false;
                                    Logger.Debug("Retrycount: " + retryCount);
                                    try
                                    {
                                        Logger.Debug("Deleting ACL...");
                                        this.documentsRequest.Service.Delete(new Uri(aclLink));
                                        Logger.Debug("ACL deleted");
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Debug("Deleting a ACL failed. " + ex);
                                        // The transient-error test is identical to the other two
                                        // loops, so a change to the retried status list must be
                                        // made in all three places.
                                        if (retryCount == 0
                                            || !(ex.ToString().Contains("The remote server returned an error: (408)") || ex.ToString().Contains("The remote server returned an error: (504)")
                                                 || ex.ToString().Contains("Internal Server Error") || ex.ToString().Contains("Service Unavailable")))
                                        {
                                            HandleException(ex);
                                        }
                                        else
                                        {
                                            retry = true;
                                        }
                                    }

                                    if (!retry || retryCount <= 0)
                                    {
                                        break;
                                    }

                                    Logger.Debug("Retrying...");
                                }

                                Logger.Debug("ACL delete finished.");
                                break;
                        }
                    }
                }

                // The notification runs only after every collaborator has been processed. A
                // failure while sending falls into the outer catch below.
                if (notificationOptions.Options != SolvaTraMailOptions.DontSend)
                {
                    Logger.Debug("Sending notification");
                    // The mail manager gets its own network credential, separate from the
                    // provider's credentials. Only the provider's user name is passed on, as the
                    // sender identity.
                    var mailManager = new MailManager(new NetworkCredential("MAIL_USER_PLACEHOLDER", "MAIL_PASSWORD_PLACEHOLDER"));
                    Logger.Debug("After creating mail manager instance.");
                    mailManager.Send(fileMetadata, collaboratorsChangeList, this.credentials.UserName, notificationOptions);
                }
            }
            catch (Exception ex)
            {
                // Any exception escaping the block, including one raised by sending mail, is
                // logged by message and handed to HandleException. If that call returns normally,
                // the method still goes on to reread the metadata.
                Logger.Debug("Error in updateFileMetadata method: " + ex.Message);
                HandleException(ex);
            }

            Logger.Debug("updateFileMetadata() ended");
            // Metadata is fetched again by unique id rather than returning the argument, so the
            // result reflects whatever ACL changes actually reached the server.
            return this.GetFileMetadataByPath(fileMetadata.UniqueId);
        }
    }
}
