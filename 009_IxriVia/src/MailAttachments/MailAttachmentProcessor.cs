/*
 * Moves document attachments out of Outlook mail items and lists them in the message body as
 * links. ProcessDocumentAttachments saves each document attachment to a temp file and hands the
 * set to a caller-supplied action. It then removes the attachments the action returns from the
 * mail, records them in a per-mail collection held in a static dictionary, and rewrites the body.
 * That dictionary entry is created on first access and lives until ReleaseAttachments drops it.
 * ShareWithContacts works on such a collection separately, turning contacts into collaborators for
 * each attachment.
 */
using System;
using System.Collections.Generic;
using IxriVia.Properties;

namespace MailAttachments {
    internal static class MailAttachmentProcessor {
        /// <summary>
        /// Pattern loaded from the "UglyHack" resource, compiled once and matched in Singleline
        /// mode so it can span line breaks in the HTML body; it locates the previously inserted
        /// attachment list.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex attachmentListRegex = new System.Text.RegularExpressions.Regex( IxriVia.Properties.Resources.ResourceManager.GetString( "UglyHack" ), System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.Singleline );
        /// <summary>
        /// State shared across calls, keyed by mail item, accumulating every attachment already
        /// moved out of that mail.
        /// </summary>
        private static Dictionary<Microsoft.Office.Interop.Outlook.MailItem, SolvaTra.Common.Collections.SolvatraAttachmentCollection> sharedAttachments = new Dictionary<Microsoft.Office.Interop.Outlook.MailItem, SolvaTra.Common.Collections.SolvatraAttachmentCollection>();
        /// <summary>
        /// Sorts by AttachmentIndex from highest to lowest.
        /// </summary>
        private static Comparison<SolvaTra.Common.Objects.SolvaTraAttachment> descendingIndexComparison = ( e, g ) => g.AttachmentIndex.CompareTo( e.AttachmentIndex );


        /// <summary>
        /// Saves the document attachments of a MailItem to temporary files and passes them to an action.
        ///  The attachments returned by the action are removed from the MailItem and listed as links in its body.
        /// </summary>
        /// <param name="e">The MailItem you want to change the attachments of.</param>
        public static void ProcessDocumentAttachments( Microsoft.Office.Interop.Outlook.MailItem e, Func<SolvaTra.Common.Collections.SolvatraAttachmentCollection, SolvaTra.Common.Collections.SolvatraAttachmentCollection> action ) {
            SolvaTra.Common.Utilities.ArgChecker.AssertArgNotNull( e, nameof( e ) );
            SolvaTra.Common.Utilities.ArgChecker.AssertArgNotNull( action, nameof( action ) );

            // Only document files are collected; other attachments stay in the mail untouched.
            var attachments = e.Attachments;
            var currentAttachments = new SolvaTra.Common.Collections.SolvatraAttachmentCollection(  );
            foreach ( Microsoft.Office.Interop.Outlook.Attachment attachment in attachments ) {
                var offiAttachment = new SolvaTra.Common.Objects.SolvaTraAttachment( attachment.FileName, attachment.Index );

                if ( offiAttachment.IsDocumentFile ) {
                    var tempFileName = SolvaTra.Common.Utilities.TempFileHandler.GetByExtension( offiAttachment.FileExtension );
                    attachment.SaveAsFile( tempFileName.FilePath );
                    offiAttachment.FullPath = tempFileName.FilePath;
                    currentAttachments.Add( offiAttachment );
                }
            }

            // The action decides which of the saved attachments are actually moved; null or an
            // empty result leaves the mail unchanged.
            var hack = action.Invoke( currentAttachments );

            if ( hack != null && hack.Count > 0 ) {
                // Removing by index shifts later items down, so the highest index goes first: with
                // indices 1 and 3, removing 1 first would turn 3 into 2 and remove the wrong item.
                hack.Sort( descendingIndexComparison );

                // Remove the shared attachments from the email
                foreach ( var attachment in hack ) {
                    e.Attachments.Remove( attachment.AttachmentIndex );

                    var attachmentCollection = GetAttachmentCollection( e );

                    // Repeated processing of the same mail may return an attachment already
                    // recorded, so duplicates are skipped.
                    if ( !attachmentCollection.Contains( attachment ) ) {
                        attachmentCollection.Add( attachment );
                    }
                }
                // Make text changes to e
                AppendAttachmentList( e );
            }
        }

        public static void AppendAttachmentList( Microsoft.Office.Interop.Outlook.MailItem e ) {
            SolvaTra.Common.Utilities.ArgChecker.AssertArgNotNull( e, nameof( e ) );

            // Builds the list from everything recorded for this mail, not just the latest batch.
            SolvaTra.Common.Collections.SolvatraAttachmentCollection attachments = GetAttachmentCollection( e );

            var builder = new System.Text.StringBuilder();

            if ( e.BodyFormat == Microsoft.Office.Interop.Outlook.OlBodyFormat.olFormatRichText || e.BodyFormat == Microsoft.Office.Interop.Outlook.OlBodyFormat.olFormatHTML ) {
                for ( var i = 0; i < attachments.Count; i++ ) {
                    var attachment = attachments[i];

                    // Every listed attachment must carry metadata, since its Uri is the link
                    // target.
                    SolvaTra.Common.Utilities.ArgChecker.AssertArgNotNull( attachment.DocumentMetadata, nameof( attachment.DocumentMetadata ) );
                    string resource;
                    // Entries alternate between two templates by position: i = 0 and 2 use the
                    // first, i = 1 uses the second.
                    if ( i % 2 == 0 ) {
                        resource = IxriVia.Properties.Resources.ResourceManager.GetString( "HTMLEmailSendAttachmentFirst" );
                    } else {
                        resource = IxriVia.Properties.Resources.ResourceManager.GetString( "HTMLEmailSendAttachmentSecond" );
                    }

                    // Both the Uri and the file name are HTML-encoded before being placed into the
                    // template.
                    builder.AppendFormat( resource,
                                          System.Net.WebUtility.HtmlEncode( Convert.ToString( attachment.DocumentMetadata.Uri ) ),
                                          System.Net.WebUtility.HtmlEncode( attachment.FileName ) );
                }

                var regex = attachmentListRegex.Match( e.HTMLBody );
                var h1 = IxriVia.Properties.Resources.ResourceManager.GetString( "HTMLEmailSendFormatHeader" )
                         + string.Format( IxriVia.Properties.Resources.ResourceManager.GetString( "HTMLEmailSendAttachment" ), builder )
                         + IxriVia.Properties.Resources.ResourceManager.GetString( "HTMLEmailSendFormatFooter" );

                // Any earlier list is stripped so the rebuilt full list replaces it rather than
                // stacking a second copy.
                if ( regex.Success ) {
                    // If we have previously sent attachments
                    e.HTMLBody = attachmentListRegex.Replace( e.HTMLBody, string.Empty );
                }

                // Lower-casing makes the search for the closing body tag case-insensitive, and the
                // last occurrence is used so the list lands just before it.
                int firstIndex = e.HTMLBody.ToLower().LastIndexOf( "</body>" );
                e.HTMLBody = e.HTMLBody.Insert( firstIndex, h1 );
            } else {
                foreach ( var attachment in attachments ) {
                    SolvaTra.Common.Utilities.ArgChecker.AssertArgNotNull( attachment.DocumentMetadata, nameof( attachment.DocumentMetadata ) );
                    // Arguments are swapped by the format, giving lines like "report.docx: <uri>".
                    builder.AppendFormat( "{1}: {0}" + Environment.NewLine, attachment.DocumentMetadata.Uri, attachment.FileName );
                }

                // Plain bodies are only appended to; no earlier list is removed here.
                e.Body += IxriVia.Properties.Resources.ResourceManager.GetString( "PlainEmailSendFormatHeader" ) + Environment.NewLine + builder;
            }
        }

        /// <summary>
        /// Creates an empty collection on first request, so callers never receive null for a known
        /// mail.
        /// </summary>
        public static SolvaTra.Common.Collections.SolvatraAttachmentCollection GetAttachmentCollection( Microsoft.Office.Interop.Outlook.MailItem e ) {
            SolvaTra.Common.Utilities.ArgChecker.AssertArgNotNull( e, nameof( e ) );

            if ( !sharedAttachments.ContainsKey( e ) ) {
                sharedAttachments[e] = new SolvaTra.Common.Collections.SolvatraAttachmentCollection();
            }

            return sharedAttachments[e];
        }

        public static void ShareWithContacts( SolvaTra.Common.Collections.SolvatraAttachmentCollection e, List<SolvaTra.Common.Objects.SolvaTraContact> contacts, Action<SolvaTra.Common.Objects.SolvaTraFileMetadata, List<SolvaTra.Common.Objects.SolvaTraCollaborator>> action ) {
            foreach ( var attachment in e ) {
                var collaborators = new List<SolvaTra.Common.Objects.SolvaTraCollaborator>();

                foreach ( var contact in contacts ) {
                    // Each contact gets a collaborator carrying the attachment's own Premissions,
                    // so permissions can differ per attachment.
                    var c = new SolvaTra.Common.Objects.SolvaTraCollaborator( contact, attachment.Premissions );
                    collaborators.Add( c );
                }

                // The action runs once per attachment, with one collaborator per contact.
                action( attachment.DocumentMetadata, collaborators );
            }
        }

        public static void ReleaseAttachments( Microsoft.Office.Interop.Outlook.MailItem e ) {
            // A mail with no entry is ignored; removal ends the state accumulated for it.
            if ( sharedAttachments.ContainsKey( e ) ) {
                sharedAttachments.Remove( e );
            }
        }
    }
}
