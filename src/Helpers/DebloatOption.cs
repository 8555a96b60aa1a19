using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace WinDebloat.Helpers
{
    /// <summary>
    /// One option of a tab: a tweak from Regs\Options.json, applied with RegFile and undone with
    /// RegUndoFile, or a startup entry switched on and off through its StartupItem.
    /// </summary>
    public class DebloatOption : INotifyPropertyChanged
    {
        private const string TAG = "DebloatOption";

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }
        public string Tab { get; set; }
        public string RegFile { get; set; }
        public string RegUndoFile { get; set; }
        public string Launch { get; set; }
        public string Url { get; set; }
        public bool RestartExplorer { get; set; }
        public bool IsAdminModeRequired { get; set; }

        private StartupHelper.StartupItem StartupItem;

        // The state read at load or taken by the last ResetChanged
        private bool bEnabledApplied;

        private bool _Enabled;
        public bool Enabled
        {
            get
            {
                return _Enabled;
            }
            set
            {
                if (_Enabled != value)
                {
                    _Enabled = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Enabled)));
                }
            }
        }

        /// <summary>
        /// Enabled differs from the state read at load or taken by the last ResetChanged.
        /// </summary>
        public bool IsChanged
        {
            get { return Enabled != bEnabledApplied; }
        }

        public DebloatOption()
        {
        }

        public DebloatOption(StartupHelper.StartupItem oItem)
        {
            StartupItem = oItem;
            Name = oItem.FriendlyName;
            Tab = "Startup";
            Launch = oItem.Command;
            IsAdminModeRequired = oItem.HiveStartupApprove == RegistryHive.LocalMachine;
            _Enabled = oItem.Enabled;
            ResetChanged();
        }

        /// <summary>
        /// Takes the current Enabled as the applied state.
        /// </summary>
        public void ResetChanged()
        {
            bEnabledApplied = Enabled;
        }

        /// <summary>
        /// Writes the current Enabled: a startup entry's StartupApproved value, or the .reg file
        /// (RegFile when Enabled, RegUndoFile when not).
        /// </summary>
        public void Apply()
        {
            Log.d(TAG, "Apply() " + Name + " (Enabled=" + Enabled + ")");

            if (StartupItem != null)
            {
                StartupItem.Enabled = Enabled;
            }
            else
            {
                RegFileData oData = RegFileData.LoadFile(Enabled ? RegFile : RegUndoFile);
                if (oData != null)
                {
                    oData.Apply();
                }
            }
            ResetChanged();
        }

        public override string ToString()
        {
            return Name;
        }

        public static List<DebloatOption> GetAllOptions()
        {
            return GetOptionsByTab(null);
        }

        /// <summary>
        /// New options of one tab, with Enabled read from the registry. "Startup" lists the
        /// startup entries; null lists the data file's options of every tab, then the startup
        /// entries.
        /// </summary>
        public static List<DebloatOption> GetOptionsByTab(string sTab)
        {
            List<DebloatOption> lstOptions = new List<DebloatOption>();

            if (!string.Equals(sTab, "Startup"))
            {
                // App.AppPath, read here without App, which Mono can't load
                string sRegsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Regs");
                string sJson = File.ReadAllText(Path.Combine(sRegsPath, "Options.json"));
                foreach (DebloatOption oOption in JsonConvert.DeserializeObject<List<DebloatOption>>(sJson))
                {
                    if (sTab == null || string.Equals(oOption.Tab, sTab))
                    {
                        oOption.RegFile = Path.Combine(sRegsPath, oOption.RegFile);
                        oOption.RegUndoFile = Path.Combine(sRegsPath, oOption.RegUndoFile);

                        RegFileData oData = RegFileData.LoadFile(oOption.RegFile);
                        oOption._Enabled = oData != null && oData.IsEnabled;
                        oOption.ResetChanged();
                        lstOptions.Add(oOption);
                    }
                }
            }

            if (sTab == null || string.Equals(sTab, "Startup"))
            {
                foreach (StartupHelper.StartupItem oItem in StartupHelper.StartupItems)
                {
                    lstOptions.Add(new DebloatOption(oItem));
                }
            }

            return lstOptions;
        }
    }
}
