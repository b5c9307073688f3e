/*
 * Holds one on/off flag for each of 32 warning types, created by casting 0 to 31 to
 * GpxWarningType. On first access the flags are restored from JSON in the settings, and they are
 * written back whenever a SaveSettingsRequestMessage arrives. The single shared instance registers
 * for that message in its private constructor. A type missing from the stored data defaults to
 * checked, and so does every type when the setting is empty or cannot be read. Lookups by type
 * read an unknown type as checked and ignore attempts to set it.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Managers
{
    public class WarningFilterManager
    {
        private List<WarningTypeViewModel> warningTypes;
        public List<WarningTypeViewModel> WarningTypes
        {
            get
            {
                if (warningTypes == null)
                {
                    List<WarningTypeViewModel> warningTypesCore = null;
                    if (!string.IsNullOrEmpty(Settings.Default.WarningsFilterValues))
                    {
                        try
                        {
                            warningTypesCore = JsonConvert.DeserializeObject<List<WarningTypeViewModel>>(Settings.Default.WarningsFilterValues);
                        }
                        catch (Exception ex)
                        {
                            // Unreadable JSON is cleared from the settings, and every type falls
                            // back to checked.
                            Settings.Default.WarningsFilterValues = null;
                            Trace.WriteLine($"WarningFilterManager.WarningTypes.Get failed: {ex} ", "Error");
                        }
                    }

                    warningTypes = new List<WarningTypeViewModel>();
                    // The list always gets exactly 32 entries, however many were stored. Stored
                    // entries with values outside 0 to 31 are dropped.
                    for (int i = 0; i < 32; i++)
                    {
                        // For example, a stored entry for type 3 with IsChecked false gives false,
                        // while an absent type 4 gives true. If a type was stored twice, the first
                        // match wins.
                        bool isChecked = warningTypesCore?.FirstOrDefault(s => (int)s.WarningType == i)?.IsChecked ?? true;
                        this.warningTypes.Add(new WarningTypeViewModel((GpxWarningType)i, isChecked));
                    }
                }

                return warningTypes;
            }
        }

        private static WarningFilterManager current;
        public static WarningFilterManager Current
        {
            get
            {
                if (current == null)
                {
                    current = new WarningFilterManager();
                }

                return current;
            }
        }

        private WarningFilterManager()
        {
            // The constructor runs only once through Current, so the handler is registered a
            // single time.
            Messenger.Default.Register<SaveSettingsRequestMessage>(this, this.OnSaveSettingsRequest);
        }

        private void OnSaveSettingsRequest(SaveSettingsRequestMessage message)
        {
            try
            {
                // Reading WarningTypes here builds the list if it is not loaded yet, so a save
                // always writes the full list. If serializing fails, the error is only traced and
                // the old setting stays.
                if (this.WarningTypes != null && this.WarningTypes.Any())
                {
                    Settings.Default.WarningsFilterValues = JsonConvert.SerializeObject(this.WarningTypes);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WarningFilterManager.OnSaveSettingRequest failed: {ex}", "Error");
            }
        }

        public bool GetIsChecked(GpxWarningType warningType)
        {
            var warningTypeCore = WarningTypes.FirstOrDefault(t => t.WarningType == warningType);
            if (warningTypeCore == null)
            {
                // A type with no entry counts as checked, which matches the default used when
                // loading.
                return true;
            }

            return warningTypeCore.IsChecked;
        }

        public void SetIsChecked(GpxWarningType warningType, bool isChecked)
        {
            var warningTypeCore = WarningTypes.FirstOrDefault(t => t.WarningType == warningType);
            if (warningTypeCore != null)
            {
                warningTypeCore.IsChecked = isChecked;
            }
        }
    }
}
