/*
 * Supplies the provider's three UI data sections and the file and error helpers used during sync.
 * Each section pairs an item list data set, which pulls its items through a delegate, with an
 * ItemListPanel whose item selections all go to HandleSyncObject. Sync failures are either retried
 * through RetryHandler or passed to HandleSyncException, which logs them and throws an
 * ApplicationException carrying a message key. The file helpers convert between Office file types,
 * extensions and MIME types, clean up names, and write downloaded bytes to a local file.
 */
using Google.GData.AccessControl;
using Google.GData.Client;
using Google.GData.Documents;
using SolvaTra.Common;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using NLog;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Objects.DataSections;
using MeldeDex;

namespace SolvaTra.ServiceProviders
{
    /// <summary>
    /// Implementation of provider for Google Sites
    /// </summary>
    public partial class GoogleSitesServiceProvider : AbstractServiceProvider
    {
        /// <inheritdoc/>
        public override SolvaTraSection[] GetDataSections()
        {
            // The array is filled only at the end, in the order first, activity, third.
            SolvaTraSection[] sections = new SolvaTraSection[3];

            // Item selection handler shared by all panels
            Action<ISolvaTraObject> onActivity = HandleSyncObject;

            // First section
            SolvaTraSectionItemListData firstSubSection = new SolvaTraSectionItemListData(GetFirstSectionItems);
            firstSubSection.Label = "Section_title_1";

            SolvaTraSection firstSection = new SolvaTraSection();
            firstSection.AddDataSet(firstSubSection);
            // This panel differs from the third section's panel only in passing -1 where that one
            // passes 20.
            firstSection.AddSectionPanel(new ItemListPanel(onActivity, typeof(ListItemLabel), -1, 10));

            // Activity section
            SolvaTraSectionItemListData activitySubSection = new SolvaTraSectionItemListData(GetActivityItems);
            activitySubSection.Label = "Activity_title";

            SolvaTraSection activitySection = new SolvaTraSection();
            activitySection.AddDataSet(activitySubSection);
            // Unlike the other two panels, this one lists ActivityItem entries and passes 8
            // instead of 10.
            activitySection.AddSectionPanel(new ItemListPanel(onActivity, typeof(ActivityItem), 20, 8));

            // Third section
            SolvaTraSectionItemListData thirdSubSection = new SolvaTraSectionItemListData(GetThirdSectionItems);
            thirdSubSection.Label = "Section_title_3";

            SolvaTraSection thirdSection = new SolvaTraSection();
            thirdSection.AddDataSet(thirdSubSection);
            thirdSection.AddSectionPanel(new ItemListPanel(onActivity, typeof(ListItemLabel), 20, 10));

            // Link Sections
            sections[0] = firstSection;
            sections[1] = activitySection;
            sections[2] = thirdSection;

            return sections;

        }

        /// <summary>
        /// Every branch throws. Known failures are wrapped in an ApplicationException whose message
        /// is a key, with the original kept as the inner exception. Any other exception is thrown
        /// again as it is.
        /// </summary>
        private static void HandleSyncException(Exception exception)
        {
            Logger logger = SolvaTraApplication.GetLoggerInstance();
            logger.Error("Sync exception: " + exception);

            // ToString includes the message, stack trace and inner exceptions, so the marker
            // checks below search all of that text.
            string exceptionText = exception.ToString();
            Type exceptionType = exception.GetType();

            // These tests compare the exact runtime type with ==, so a subclass of a listed
            // exception does not match here and falls through to the later checks.
            if (exceptionType == typeof(InvalidCredentialsException) ||
                exceptionType == typeof(AccountDeletedException) ||
                exceptionType == typeof(AccountDisabledException) ||
                exceptionType == typeof(AuthenticationException))
            {
                // Invalid credentails
                logger.Error("Invalid credentials.");
                // The message puts the configured application name in brackets after the key.
                throw new ApplicationException(String.Concat("InvalidCredentialsException [", SolvaTra.Configuration.ApplicationConfiguration.ApplicationName, "]"), exception);
            }
            else if (exceptionType == typeof(ServiceUnavailableException))
            {
                logger.Error("Using too many requests.");
                throw new ApplicationException("ErrorUsingTooManyRequests", exception);
            }
            else if (exceptionType == typeof(GDataForbiddenException) ||
                    exceptionText.Contains("ERROR_MARKER_1"))
            {
                logger.Error("Access forbidden.");
                throw new ApplicationException("ErrorForbidden", exception);
            }
            else if (exceptionText.Contains("ERROR_MARKER_2") ||
                    exceptionText.Contains("ERROR_MARKER_3"))
            {
                logger.Error("Connection error.");
                throw new ApplicationException("ErrorConnection", exception);
            }
            else if (exceptionText.Contains("ERROR_MARKER_4"))
            {
                logger.Error("Request timed out.");
                throw new ApplicationException("ErrorTimeout", exception);
            }
            else if (exceptionText.Contains("ERROR_MARKER_5"))
            {
                logger.Error("Server error.");
                throw new ApplicationException("ErrorServer", exception);
            }
            else if (exceptionType == typeof(GDataRequestException))
            {
                logger.Error("Request exception");
                throw new ApplicationException("ErrorNetwork", exception);
            }
            else if (exceptionText.Contains("ERROR_MARKER_6"))
            {
                logger.Error("Service error.");
                throw new ApplicationException("ErrorService", exception);
            }
            else if (exceptionType == typeof(CaptchaRequiredException))
            {
                // CAPTCHA required
                logger.Error("Captcha required.");
                throw new ApplicationException("CaptchaRequiredException", exception);
            }
            else
            {
                throw exception;
            }
        }

        /// <summary>
        /// The file name is the last segment of sitePath. The extension is whatever follows the
        /// last dot, lowercased. For "a/b/report" with MICROSOFT_WORD_NEW there is no dot, so
        /// LastIndexOf gives -1 and Substring(0) yields the whole path. That is not a listed
        /// extension, so ".docx" is trimmed to "docx" and the name becomes "report.docx".
        /// </summary>
        private static String SaveBytesToFile(byte[] data, OfficeFileType fileType, String sitePath)
        {
            FileStream file = null;
            Logger logger = SolvaTraApplication.GetLoggerInstance();
            logger.Error("Saving file.");

            String filename = Path.GetFileName(sitePath);
            String extension = sitePath.Substring(sitePath.LastIndexOf(".") + 1).ToLower();

            if (extension != "doc" && extension != "docx" && extension != "xls" && extension != "xlsx" && extension != "ppt")
            {
                // When this branch runs, fileType must map to an extension. Otherwise
                // GetFileExtension returns null and TrimStart throws.
                String typeExtension = GetFileExtension(fileType);
                filename = String.Concat(filename, ".", typeExtension.TrimStart('.'));
            }

            // A bare file name is resolved against the process's current working directory, so the
            // file is written there.
            String newFilename = Path.GetFullPath(filename);

            // FileMode.Create overwrites any existing file with the same name.
            file = new FileStream(newFilename, FileMode.Create);
            file.Write(data, 0, data.Length);
            file.Flush();
            file.Close();

            logger.Error("File saved.");
            return newFilename;
        }

        /// <summary>
        /// The lookup is an exact, case-sensitive match on the whole string including the leading
        /// dot. ".docx" gives MICROSOFT_WORD_NEW, while ".DOCX" or "report.docx" give NONE.
        /// </summary>
        private static OfficeFileType GetOfficeFileType(String filename)
        {
            if (string.IsNullOrEmpty(filename))
                return OfficeFileType.NONE;

            // The integers are only intermediate codes, turned into enum values by the switch
            // below.
            Dictionary<String, int> fileTypeDictionary = new Dictionary<String, int>
            {
                {".doc", 0},
                {".ppt", 1},
                {".xls", 2},
                {".docx", 3},
                {".pptx", 4},
                {".xlsx", 5}
            };
            int value;


            if (fileTypeDictionary.TryGetValue(filename, out value))
            {
                switch (value)
                {
                    case 0: return OfficeFileType.MICROSOFT_WORD;
                    case 1: return OfficeFileType.MICROSOFT_POWERPOINT;
                    case 2: return OfficeFileType.MICROSOFT_EXCEL;
                    case 3: return OfficeFileType.MICROSOFT_WORD_NEW;
                    case 4: return OfficeFileType.MICROSOFT_POWERPOINT_NEW;
                    case 5: return OfficeFileType.MICROSOFT_EXCEL_NEW;
                }
            }

            return OfficeFileType.NONE;
        }


        /// <summary>
        /// Maps each Office type to its dotted extension, reversing GetOfficeFileType. It returns
        /// null for NONE or any unmapped value.
        /// </summary>
        private static String GetFileExtension(OfficeFileType type)
        {
            switch (type)
            {
                case OfficeFileType.MICROSOFT_WORD: return ".doc";
                case OfficeFileType.MICROSOFT_EXCEL: return ".xls";
                case OfficeFileType.MICROSOFT_POWERPOINT: return ".ppt";
                case OfficeFileType.MICROSOFT_WORD_NEW: return ".docx";
                case OfficeFileType.MICROSOFT_EXCEL_NEW: return ".xlsx";
                case OfficeFileType.MICROSOFT_POWERPOINT_NEW: return ".pptx";
            }
            return null;
        }

        /// <summary>
        /// Returns the MIME content type for each Office format, or null when the type has no
        /// mapping.
        /// </summary>
        private static String GetContentType(OfficeFileType type)
        {
            switch (type)
            {
                case OfficeFileType.MICROSOFT_WORD: return "application/msword";
                case OfficeFileType.MICROSOFT_EXCEL: return "application/vnd.ms-excel";
                case OfficeFileType.MICROSOFT_POWERPOINT: return "application/vnd.ms-powerpoint";
                case OfficeFileType.MICROSOFT_WORD_NEW: return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                case OfficeFileType.MICROSOFT_EXCEL_NEW: return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                case OfficeFileType.MICROSOFT_POWERPOINT_NEW: return "application/vnd.openxmlformats-officedocument.presentationml.presentation";
            }
            return null;
        }

        /// <summary>
        /// Each character the platform disallows in file names becomes '_'; on Windows, "a:b?.doc"
        /// becomes "a_b_.doc". A null name throws on the first Replace.
        /// </summary>
        private static String SanitizeFileName(String fileName)
        {
            char[] invalidChars = Path.GetInvalidFileNameChars();
            foreach (char invalidChar in invalidChars)
            {
                fileName = fileName.Replace(invalidChar, '_');
            }
            return fileName;
        }

        /// <summary>
        /// Only forward slashes are replaced, so "x/y" becomes "x_y" while other characters stay as
        /// they are.
        /// </summary>
        private static String ReplaceSeparators(String original)
        {
            original = original.Replace("/", "_");
            return original;
        }

        /// <summary>
        /// Runs the action through RetryHandler with OnRetryException and up to MaxRetryCount
        /// attempts. If it still fails, HandleSyncException turns the error into a keyed
        /// ApplicationException, and that exception is what reaches the caller.
        /// </summary>
        private void RunWithRetry(System.Action action)
        {
            Action<Exception> exceptionHandler = null;
            try
            {
                if (exceptionHandler == null)
                {
                    exceptionHandler = OnRetryException;
                }
                RetryHandler.RetryAction(action, exceptionHandler, MaxRetryCount);
            }
            catch (Exception e)
            {
                HandleSyncException(e);
                throw;
            }
        }

        /// <summary>
        /// Default exception handler
        /// </summary>
        /// <param name="ex">the encountered exception</param>
        /// <param name="counter">the retry counter</param>
        /// <returns>true if the action may be retried</returns>
        private static bool ShouldRetry(Exception ex, int counter)
        {
            // The attempt is retried only while the counter is positive and the exception is
            // retryable. With counter 0, or an exception that is not retryable,
            // HandleSyncException runs and throws instead.
            if (counter > 0 && IsRetryableException(ex))
            {
                return true;
            }
            HandleSyncException(ex);
            return false;
        }
    }
}
