/*
 * Static helpers for the license utility screens: length checks for user names and passwords, a
 * parse check for e-mail addresses, key trimming, and an import that lets the user pick a license
 * or credentials file. The checks have no side effects. The import opens a file dialog, reads the
 * chosen file and returns a license key, taken from the whole file or from a JSON dictionary
 * depending on the extension. Import errors are shown in a message box owned by the passed window
 * instead of being thrown.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using DorsaTia.Extensions;

namespace DorsaTia.ViewModels
{
    static public class LicenseUtilityCommon
    {

        /// <summary>
        /// Null and empty both give null; otherwise surrounding whitespace is removed, so "  ABC "
        /// becomes "ABC", but a whitespace-only key such as "   " becomes an empty string, not
        /// null.
        /// </summary>
        static public string TrimLicenseKey(string licenseKey)
        {
            if (string.IsNullOrEmpty(licenseKey))
            {
                return null;
            }
            return licenseKey.Trim();
        }

        /// <summary>
        /// Only length is checked: at least 8 characters, with spaces counting, so "abcdefgh"
        /// passes and "abc" or null fails.
        /// </summary>
        static public bool IsUserNameValid(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return false;
            }
            if (userName.Length < 8)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validity is whatever System.Net.Mail.MailAddress accepts; its constructor throws on
        /// null, empty or malformed input, and the catch turns that into false.
        /// </summary>
        static public bool IsEmailValid(string email)
        {
            try
            {
                var orEmailAddress = new System.Net.Mail.MailAddress(email);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same rule as user names: non-empty and at least 8 characters, with no check of character
        /// kinds.
        /// </summary>
        static public bool IsPasswordValid(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return false;
            }
            if (password.Length < 8)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the license key from the chosen file, or null on cancel, an unusable file or an
        /// error. credentials is reset to null first and is filled only by a .json file; it can
        /// stay filled even when null is returned, for example when the key's serial number is not
        /// positive.
        /// </summary>
        static public string ImportLicenseOrCredentials(Window window, out Dictionary<string, string> credentials)
        {
            credentials = null;
            try
            {
                var commonOpenFileDialog = new CommonOpenFileDialog
                {
                    Title = Properties.Resources.Title_SelectALicenseFile,
                    IsFolderPicker = false,
                    Multiselect = false,
                    EnsureFileExists = true,
                    EnsurePathExists = true,
                    EnsureValidNames = true,
                };
                commonOpenFileDialog.Filters.Add(new CommonFileDialogFilter(Properties.Resources.FileType_LicenseOrCredentials, "*.lic;*.json"));
                commonOpenFileDialog.Filters.Add(new CommonFileDialogFilter(Properties.Resources.Text_License, "*.lic"));
                commonOpenFileDialog.Filters.Add(new CommonFileDialogFilter(Properties.Resources.Text_Credentials, "*.json"));
                commonOpenFileDialog.Filters.Add(new CommonFileDialogFilter(Properties.Resources.FileType_AllFiles, "*.*"));

                var dialogResult = Helpers.CommonDialogHelper.ShowDialog(commonOpenFileDialog);
                if (dialogResult == CommonFileDialogResult.Ok)
                {
                    if (File.Exists(commonOpenFileDialog.FileName))
                    {
                        // check license file first
                        if (StringComparer.InvariantCultureIgnoreCase.Equals(Path.GetExtension(commonOpenFileDialog.FileName), ".lic"))
                        {
                            // Extension matching ignores case, so "KEY.LIC" counts. The whole file
                            // text is the key and must yield a serial number above zero; only this
                            // path stores it in LicenseManager.Current.InterimsLicenseKey, and any
                            // other .lic outcome returns null without a message.
                            var licenseContent = File.ReadAllText(commonOpenFileDialog.FileName);
                            if (!string.IsNullOrEmpty(licenseContent))
                            {
                                var licenseSerial = Helpers.LicenseHelper.GetLicenseSerialNumber(licenseContent);
                                if (licenseSerial > 0)
                                {
                                    Managers.LicenseManager.Current.InterimsLicenseKey = licenseContent;
                                    return licenseContent;
                                }
                            }
                            return null;
                        }

                        // next check whether it is credentials
                        if (StringComparer.InvariantCultureIgnoreCase.Equals(Path.GetExtension(commonOpenFileDialog.FileName), ".json"))
                        {
                            var crendentialsContent = File.ReadAllText(commonOpenFileDialog.FileName);
                            if (!string.IsNullOrEmpty(crendentialsContent))
                            {
                                // The JSON must be a flat object of string values with a
                                // LicenseKey entry; indexing without that entry throws, which the
                                // outer catch reports. Files with neither extension fall through
                                // to null silently.
                                credentials = JsonConvert.DeserializeObject<Dictionary<string, string>>(crendentialsContent);
                                if (credentials.IsNullOrEmpty())
                                {
                                    return null;
                                }
                                var licenseKey = credentials[@"LicenseKey"];
                                var licenseSerial = Helpers.LicenseHelper.GetLicenseSerialNumber(licenseKey);
                                if (licenseSerial > 0)
                                {
                                    return licenseKey;
                                }
                            }
                        }
                    }
                    else
                    {
                        CustomControls.MessageBoxEx.Show(window, Properties.Resources.Error_SelectValidLicenseFile, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                CustomControls.MessageBoxEx.Show(window, Properties.Resources.Error_AnErrorOccured + " " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return null;
        }
    }
}
