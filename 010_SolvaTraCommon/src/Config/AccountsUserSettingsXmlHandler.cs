/*
 * Loads and saves the per-user account list as an AccountsSettings document holding an Accounts
 * element with Account children. GetByPath reads the file with retries and hands it to the private
 * constructor, which loads each account separately, drops duplicate UniqueIds and flags entries
 * that fail. A flagged file is copied to a backup but kept. A file that cannot be parsed at all is
 * backed up, deleted and replaced by an empty list. A missing file is delegated to
 * AccountsMigrationManager. Save serializes every account and writes the document with the same
 * retry pattern.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;

namespace SolvaTra.Common.Config
{
    /// <summary>
    /// Manages User-specific settings of all accounts
    /// </summary>
    public class AccountsUserSettingsXmlHandler
    {
        #region Static Members

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        /// <summary>
        /// Tells if one of the accounts couldn't be parsed
        /// </summary>
        private readonly bool _failedParsingAccount;

        /// <summary>
        /// Contains the list of accounts
        /// </summary>
        public AccountSettings[] Accounts { get; set; }

        /// <summary>
        /// Ctor
        /// </summary>
        public AccountsUserSettingsXmlHandler()
        {
            // Starts empty, so a missing root or Accounts element yields zero accounts rather than
            // null.
            Accounts = new AccountSettings[]{};
        }

        /// <summary>
        /// Initializes the object using the given XML
        /// </summary>
        private AccountsUserSettingsXmlHandler(XDocument xml) : this()
        {
            ArgChecker.AssertArgNotNull(xml, "xml");

            if (xml.Root != null)
            {
                XElement accountsXElem = xml.Root.Element(XmlNames.AccountsNode);
                if (accountsXElem != null)
                {
                    var accounts = new List<AccountSettings>();
                    // Each Account is parsed in its own try, so one bad entry is logged and
                    // dropped while the rest still load.
                    foreach (var accountXElem in accountsXElem.Elements("Account"))
                    {
                        try
                        {
                            var accountSettings = AccountSettings.Load(accountXElem);
                            // The first account with a given UniqueId wins: ids A, B, A give two
                            // accounts, A and B, and the second A is only logged.
                            if (accounts.All(accountSettings1 => accountSettings.UniqueId != accountSettings1.UniqueId))
                            {
                                accounts.Add(accountSettings);
                            }
                            else
                            {
                                _log.WarnFormat("Ignonring account since there is already another account with the same unique id [Account: {0}]", accountXElem);
                            }
                        }
                        catch (Exception ex)
                        {
                            _log.ErrorFormatEx("Failed parse account: {0}", ex, accountXElem);
                            // Makes GetByPath back up the file, while the accounts that did load
                            // are still returned.
                            _failedParsingAccount = true;
                        }
                    }
                    Accounts = accounts.ToArray();
                }
            }
        }

        /// <summary>
        /// Element names for the document; the Account child name is written inline in the
        /// constructor.
        /// </summary>
        private static class XmlNames
        {
            public const string DocumentRootNode = "AccountsSettings";

            public const string AccountsNode = "Accounts";
        }

        /// <summary>
        /// Accounts are serialized before the try, so an exception there propagates instead of
        /// producing false.
        /// </summary>
        public bool Save(string path)
        {
            ArgChecker.AssertArgNotNullOrEmpty(path, "path");

            var accountsXElem = new XElement(XmlNames.AccountsNode);
            foreach (var account in Accounts)
            {
                accountsXElem.Add(account.Serialize());
            }
            var rootXElem = new XElement(XmlNames.DocumentRootNode, accountsXElem);
            var xml = new XDocument(rootXElem);
            try
            {
                // Up to 5 attempts with a one second pause between them, so a file briefly held by
                // another process can still be written; a final failure is logged and the
                // caller gets false.
                RetryHandler.RetryAction(() => xml.Save(path), 5, ex => Thread.Sleep(1000));
                return true;
            }
            catch (Exception ex)
            {
                _log.Error("Error saving file after 5 attempts",ex);
                return false;
            }

        }

        /// <summary>
        /// Creates the accounts user-specific configuration container from xml.
        /// </summary>
        /// <remarks>Reads xml file</remarks>
        public static AccountsUserSettingsXmlHandler GetByPath(string path)
        {
            ArgChecker.AssertArgNotNullOrEmpty(path, "path");

            if (File.Exists(path))
            {
                try
                {
                    XDocument xml = null;
                    // The read gets the same five attempts and one-second pause per failure as
                    // Save.
                    RetryHandler.RetryAction(() =>
                    {
                        using (StreamReader streamReader = File.OpenText(path))
                        {
                            xml = XDocument.Load(streamReader);
                        }

                    }, 5, ex => Thread.Sleep(1000));
                    
                    // If xml is still null, nothing is backed up or deleted and an empty handler
                    // is returned at the end.
                    if (xml != null)
                    {
                        var retVal = new AccountsUserSettingsXmlHandler(xml);
                        if (retVal._failedParsingAccount)
                        {
                            // After a partial parse failure the original file stays in place; only
                            // a copy is made.
                            BackupConfiguration(path);
                        }
                        return retVal;
                    }
                }
                catch (IOException ex)
                {
                    _log.Error("IO-Error occurred while trying to read the config file", ex);
                    // IO errors are rethrown and leave the file untouched, unlike the parse errors
                    // below.
                    throw;
                }
                catch (Exception ex)
                {
                    // Other errors, such as an XmlException from malformed content, discard the
                    // whole configuration.
                    _log.WarnFormatEx("Can't parse xml configuration from path '{0}'. Clearing the configuration.", ex, path);
                    BackupConfiguration(path);
                    // With the file gone, the next GetByPath call takes the migration path
                    // instead.
                    File.Delete(path);
                }
            }
            else
            {
                //Check if we have an old configuration
                return AccountsMigrationManager.MigrateAccounts(path);
            }

            // Reached after a parse error (the file was backed up and deleted): the caller gets an
            // empty set of accounts.
            return new AccountsUserSettingsXmlHandler();
        }

        private static void BackupConfiguration(string path)
        {
            // For example, "accounts.xml" is copied to "accounts.xml.invalid_backup"; overwrite is
            // true, so only the latest copy survives.
            string invalidBackupPath = string.Format("{0}.invalid_backup", path);
            _log.InfoFormat("Saving configuration backup to '{0}'", invalidBackupPath);
            if(_log.IsDebugEnabled)
            {
                _log.Debug("Invalid file content:");
                // The full invalid content is logged only when debug logging is on.
                _log.Debug(File.ReadAllText(path));
            }
    
            File.Copy(path, invalidBackupPath, true);
        }
    }
}
