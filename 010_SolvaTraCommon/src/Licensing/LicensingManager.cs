/*
 * Decides whether an account may use a feature from license files kept in a per-user folder.
 * CheckIfLicenseAvailable matches files to the account, decrypts them through
 * GetLicenseKeyFromFile, and checks their type and age, deleting files that are mismatched or
 * expired. With no usable file it asks the helper for a key, and GetEvaluationLicense stores that
 * key encrypted after any EULA acceptance.
 */
using System;
using LicenserHelper;
using LicensingCommon;
using System.Windows.Forms;
using System.IO;
using OGURA;
using NLog;
using SolvaTra.Common.Eula;

namespace SolvaTra.Common.Licensing
{
    public class LicensingManager
    {

        /// <summary>
        /// Suffix that turns an activation identity into a license file name; it is stripped again
        /// when files are matched to an account.
        /// </summary>
        private const string LICENSEDIRECTORY = ".oslicense";
        
        public static bool CheckIfLicenseAvailable(string account, string featureInfo)
        {
            DirectoryInfo di = new DirectoryInfo(GetLicensePath());
            FileInfo[] files = di.GetFiles();
            FileInfo file = null;
            LicenseKey lk = null;
            LicensingMessageBox lm = null;

            int i = 0;
            while (i < files.Length)
            {
                // A file named user1.oslicense matches account USER1, because the suffix is
                // removed and both sides are lower-cased.
                file = files[i];

                // The file does not belong to the account
                if (file.Name.Replace(LICENSEDIRECTORY, string.Empty).ToLower() != account.ToLower())
                {
                    i++;
                    continue;
                }

                lk = GetLicenseKeyFromFile(file.Name);

                // The account does not correspond to the account from config file
                if (!lk.ActivationIdentity.Equals(account, StringComparison.OrdinalIgnoreCase))
                {
                    // The file name matched but the decrypted identity did not, so the file is
                    // removed and scanning continues.
                    file.Delete();
                    i++;
                    continue;
                }

                switch (lk.LicenseType)
                {
                    // This is user license, good
                    case LicenseType.Regular:
                        return true;
                    // This is an evaluation license, but may be expired
                    case LicenseType.Trial:
                        // The evaluation has been used more than 31 days
                        if (DateTime.Now >= lk.LicenseDate.AddDays(31))
                        {
                            // A trial dated 31 or more days ago has expired: its file is deleted,
                            // the add-license dialog is shown, and false is returned without
                            // reaching the fallback below.
                            lm = new LicensingMessageBox(account, LicensingMessageBox.ShowMode.AddLicenseOnly, featureInfo);
                            file.Delete();
                            lm.ShowDialog();
                            return false;
                        }
                        return true;
                    // This is an community license, but may be expired
                    case LicenseType.Community:
                        // The community has been used more than 366 days
                        if (DateTime.Now >= lk.LicenseDate.AddDays(366))
                        {
                            // Community licenses take the same path with a 366-day limit.
                            file.Delete();
                            lm = new LicensingMessageBox(account, LicensingMessageBox.ShowMode.AddLicenseOnly, featureInfo);
                            lm.ShowDialog();
                            return false;
                        }
                        return true;
                }

                // Unknown license type, ask for a new license
                break;
            }

            // Reached when no file matched or an unknown license type stopped the loop; a null key
            // means no license was supplied.
            lk = (LicenseKey)LicensingHelper.CheckSetLicenseKey(account, featureInfo);

            if (lk != null)
                return GetEvaluationLicense(lk);
            else
                return false;
        }

        private static bool GetEvaluationLicense(LicenseKey lk)
        {
            string licenseFile;
            EulaForm ef = null;
            bool result;
            TextWriter writeFile;

            // Naming the file after the key's identity lets a later check for the same account
            // find it.
            licenseFile = Path.Combine(GetLicensePath(), lk.ActivationIdentity + LICENSEDIRECTORY);

            // The EULA is shown only when no file exists yet; declining it shows the
            // evaluation-limitation message and writes nothing.
            if (!File.Exists(licenseFile))
            {
                ef = new EulaForm(true, false);
                ef.ShowDialog(out result);

                if (!result)
                {
                    MessageBox.Show(Constant.EVALUATIONLIMITATION, Constant.EVALUATIONLIMITATIONTITLE, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }
            }

            // StreamWriter replaces any existing file, so the encrypted key overwrites the
            // previous license.
            writeFile = new StreamWriter(licenseFile);

            writeFile.Write(LicensingHelper.EncryptLicenseKey(lk));

            writeFile.Close();

            return true;
        }

        private static LicenseKey GetLicenseKeyFromFile(string licensePath)
        {
            TextReader readFile;
            string licenseKey = string.Empty;

            readFile = new StreamReader(Path.Combine(GetLicensePath(), licensePath));
            licenseKey = readFile.ReadToEnd();
            readFile.Close();

            return (LicenseKey)LicensingHelper.DecryptLicenseKey(licenseKey);
        }

        private static string GetLicensePath()
        {
            // Cuts UserAppDataPath at the last occurrence of a fixed marker and keeps the part
            // before it as the license folder.
            return Application.UserAppDataPath.Substring(0, Application.UserAppDataPath.LastIndexOf("<unreadable>"));
        }

    }
}
