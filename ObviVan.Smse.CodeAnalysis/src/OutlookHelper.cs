using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace ObviVan.Smse.CodeAnalysis
{
    /// <summary>
    /// Prepares Outlook for a question: the question's profile (.prf) and store (.pst/.gmx) are
    /// copied to Outlook's side and the "ObviVan" profile is made the one Outlook starts with;
    /// restoring puts the user's own settings back.
    /// </summary>
    public static class OutlookHelper
    {
        public const string ProfileName = "ObviVan";

        /// <summary>
        /// The user's Outlook settings that setup changes, under
        /// HKEY_CURRENT_USER\Software\Microsoft\Office\{version}.0\.
        /// </summary>
        private static readonly (string key, string name)[] Settings =
        {
            ("Outlook", "DefaultProfile"),
            ("Outlook\\Setup", "ImportPRF"),
            ("Outlook\\Setup", "First-Run"),
            ("Outlook\\Setup", "FirstRun")
        };

        private static Dictionary<(string key, string name), object> _userSettings;

        public static void SetupOutlook(string profile, string profileCopy, string store, string storeCopy, string version)
        {
            CopyFile(profile, profileCopy);
            CopyFile(store, storeCopy);

            // Only the first setup keeps the user's settings, so a second one does not keep ours.
            if (_userSettings == null)
            {
                _userSettings = new Dictionary<(string key, string name), object>();
                foreach (var setting in Settings)
                    using (var key = OfficeKey(version, setting.key))
                        _userSettings[setting] = key.GetValue(setting.name);
            }

            // Without the first-run marks Outlook imports the profile file on its next start.
            using (var outlook = OfficeKey(version, "Outlook"))
                outlook.SetValue("DefaultProfile", ProfileName);
            using (var setup = OfficeKey(version, "Outlook\\Setup"))
            {
                setup.SetValue("ImportPRF", profileCopy);
                setup.DeleteValue("First-Run", false);
                setup.DeleteValue("FirstRun", false);
            }
        }

        public static void RestoreOutlook(string profile, string profileCopy, string store, string storeCopy, string version)
        {
            if (_userSettings != null)
            {
                foreach (var setting in _userSettings)
                    using (var key = OfficeKey(version, setting.Key.key))
                    {
                        if (setting.Value == null) key.DeleteValue(setting.Key.name, false);
                        else key.SetValue(setting.Key.name, setting.Value);
                    }

                _userSettings = null;
            }

            foreach (var copy in new[] { profileCopy, storeCopy })
            {
                try { if (File.Exists(copy)) File.Delete(copy); }
                catch (Exception) { }
            }
        }

        private static RegistryKey OfficeKey(string version, string subKey)
        {
            return Registry.CurrentUser.CreateSubKey($"Software\\Microsoft\\Office\\{version}.0\\{subKey}");
        }

        private static void CopyFile(string from, string to)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(from, to, true);
        }
    }
}
