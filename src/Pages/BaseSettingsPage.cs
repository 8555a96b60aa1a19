/*
 * Shows the options of one tab and tracks whether any differs from its applied state, through
 * IsChangePending. A subclass loads its list on page load, and a handler attached to each option
 * recomputes the pending flag whenever Enabled changes. Apply, FixAll, RestoreAll and DoItAll
 * gather options and pass them to Apply(list). That method either runs them in this process or,
 * when elevation is needed, writes them to a JSON file and relaunches the executable with the
 * runas verb. The list handed over is kept until that process exits with code 0, and only then are
 * those options reset and the flag recomputed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WinDebloat.Helpers;
using System.ComponentModel;
using Newtonsoft.Json.Linq;
using System.IO;
using WinDebloat.Dialogs;

namespace WinDebloat.Pages {
	public abstract class BaseSettingsPage: BasePage {
		private const string TAG = "BaseSettingsPage";

		#region Properties

		/// <summary>
		/// Null until the first LoadDebloatOptions; RefreshDebloatOptions sets it back to null to
		/// force a reload.
		/// </summary>
		public List<DebloatOption> DebloatOptions { get; set; }

		// The options handed to the elevated process
		private List<DebloatOption> lstOptionsSentToAdmin;

		private bool _IsChangePending = false;
		public FunctionCommand<DebloatOption> SettingsItemClickCommand { get; private set; }
		public FunctionCommand<DebloatOption> SettingsItemInfoCommand { get; private set; }

        protected abstract ItemsControl ItemControl { get; }

		public bool IsChangePending {
			get {
				return _IsChangePending;
			}
			set {
				if(_IsChangePending != value) {
					_IsChangePending = value;
					OnPropertyChanged(nameof(IsChangePending));
				}
			}
		}

		#endregion

		public BaseSettingsPage() {
			SettingsItemClickCommand = new FunctionCommand<DebloatOption>(delegate (DebloatOption T) { OnDebloatOptionClicked(T); });
			SettingsItemInfoCommand = new FunctionCommand<DebloatOption>(delegate (DebloatOption T) { OnDebloatOptionInfo(T); });
		}

		//===

		protected virtual void LoadDebloatOptions(string sTab) {
			if(string.IsNullOrWhiteSpace(sTab))
				return;

			// Loads only when the list is null, so repeated page loads keep the same list and
			// watchers.
			if(DebloatOptions == null) {
				DebloatOptions = GetOptionsByTab(sTab);
				AddPropertyChangedWatcher(DebloatOptions);
				OnPropertyChanged(nameof(DebloatOptions));
			}
		}

		protected virtual List<DebloatOption> GetOptionsByTab(string sTab) {
			return DebloatOption.GetOptionsByTab(sTab);
		}

		protected override void OnLoaded() {
			base.OnLoaded();
		}

		protected virtual void OnDebloatOptionClicked(DebloatOption option) {
			if(option == null)
				return;

			Log.d(TAG, "OnDebloatOptionClicked() " + option?.ToString());

			option.Enabled = !option.Enabled;
			Log.d(TAG, "OnDebloatOptionClicked() Enabled status changed to " + option.Enabled);
		}

		#region Option settings handlers

		/// <summary>
		/// Select all and apply
		/// </summary>
		public void FixAll() {
			Log.d(TAG, "FixAll()");

			// Only options switched from off to on are applied; with five options of which two are
			// on, three go to Apply.
			bool bChanged = false;
			if(DebloatOptions != null) {
				List<DebloatOption> changedOptions = new List<DebloatOption>();
				foreach(DebloatOption option in DebloatOptions) {
					if(!option.Enabled) {
						option.Enabled = true;
						changedOptions.Add(option);
					}
				}

				//categorize regular commands and changed regedit commands
				if(changedOptions.Count > 0)
					bChanged = Apply(changedOptions);
			}

			// Apply returns true only on the in-process path, so after an elevated relaunch the
			// flag stays set until Process_Exited.
			if(bChanged)
				IsChangePending = false;
		}

		/// <summary>
		/// Deselect all and apply
		/// </summary>
		public void RestoreAll() {
			Log.d(TAG, "RestoreAll()");

			bool bChanged = false;
			if(DebloatOptions != null) {
				List<DebloatOption> changedOptions = new List<DebloatOption>();
				foreach(DebloatOption option in DebloatOptions) {
					if(option.Enabled) {
						option.Enabled = false;
						changedOptions.Add(option);
					}
				}

				if(changedOptions.Count > 0)
					bChanged = Apply(changedOptions);
			}

			if(bChanged)
				IsChangePending = false;
		}

		/// <summary>
		/// Just applies changed settings
		/// </summary>
		public void Apply() {
			if(DebloatOptions == null)
				return;

			bool bChanged = false;
			List<DebloatOption> changedOptions = new List<DebloatOption>();
			// Unlike FixAll, this sends options changed in either direction.
			foreach(DebloatOption option in DebloatOptions) {
				if(option.IsChanged)
					changedOptions.Add(option);
			}

			//categorize regular commands and changed regedit commands
			if(changedOptions.Count > 0)
				bChanged = Apply(changedOptions);

			if(bChanged)
				IsChangePending = false;
		}

		/// <summary>
		/// Listens for changes to DebloatOption.Enabled
		/// </summary>
		/// <param name="options"></param>
		protected void AddPropertyChangedWatcher(List<DebloatOption> options) {
			if(options == null || options.Count == 0)
				return;

			foreach(DebloatOption option in options) {
				// Removing before adding leaves one subscription per option even if the same list
				// is watched twice.
				option.PropertyChanged -= DebloatOption_PropertyChanged; //safety
				option.PropertyChanged += DebloatOption_PropertyChanged;
			}
		}

		/// <summary>
		/// Listener for DebloatOption.Enabled.
		/// </summary>
		private void DebloatOption_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			if(string.Equals(e.PropertyName, nameof(DebloatOption.Enabled)))
				CheckForPendingChanges();
		}

		#endregion
		

		protected void CheckForPendingChanges() {
			if(DebloatOptions == null)
				return;

			bool bPending = false;
			// True if any option reports IsChanged; an empty list gives false.
			foreach(DebloatOption option in DebloatOptions) {
				if(option.IsChanged)
					bPending = true;
			}

			IsChangePending = bPending;
		}

		protected bool Apply(List<DebloatOption> listOptions) {
			if(listOptions == null || listOptions.Count == 0)
				return false;

			bool bResult = false;

			//track this to know whether to prompt to restart explorer
			bool bShouldRestartExplorer = false;

			Log.d(TAG, $"Apply({listOptions.Count} options)");

			//need to elevate permissions if needed
			bool bRequiresAdminModeElevation = false;
			// A single option needing admin sends the whole list to the elevated instance,
			// including options that would run here.
			if(!App.IsAdminMode) {
				foreach(DebloatOption option in listOptions) {
					if(option.IsAdminModeRequired) {
						bRequiresAdminModeElevation = true;
						break;
					}
				}
			}

			//restart as admin
			bool bContinueInCurrentInstance = true;
			if(bRequiresAdminModeElevation) {
				// Nothing is applied in this instance and the method returns false, so callers
				// keep IsChangePending.
				bContinueInCurrentInstance = false;

				RestartAsAdminForOptions(listOptions);
			}

			if(bContinueInCurrentInstance) {
				foreach(DebloatOption option in listOptions) {
					//check if we need to restart explorer
					if(option.RestartExplorer)
						bShouldRestartExplorer = true;
					
					option.Apply();
				}

				// Settings are refreshed once after all options ran, not once per option.
				User32Helper.RefreshSettings();

				bResult = true;

				//prompt for explorer restart
				if(bShouldRestartExplorer && DialogPrompt.Show(App.GetString("RestartExplorerPrompt") + "\r\n\r\n" + App.GetString("DoItNow"), DialogPrompt.PromptType.YesNo) == DialogPrompt.PromptResult.Yes)
					App.RestartExplorer();
			}

			return bResult;
		}

		protected void RestartAsAdminForOptions(List<DebloatOption> listOptions) {
			if(listOptions == null || listOptions.Count == 0)
				return;

			Log.d(TAG, "RestartAsAdminForOptions()");

			//restart as admin
			JObject json = new JObject();
			JArray jsonItems = new JArray();
			foreach(DebloatOption option in listOptions) {
				JObject jsonItem = new JObject();
				// Only file names are written, not directories.
				if(!string.IsNullOrWhiteSpace(option.RegFile))
					jsonItem["RegFile"] = Path.GetFileName(option.RegFile);
				if(!string.IsNullOrWhiteSpace(option.RegUndoFile))
					jsonItem["RegUndoFile"] = Path.GetFileName(option.RegUndoFile);
				if(!string.IsNullOrWhiteSpace(option.Launch))
					jsonItem["Launch"] = option.Launch;

				// Enabled is written for each item; other keys appear only when non-blank, so an
				// option with just Launch "x" gives {"Launch":"x","Enabled":true}.
				jsonItem["Enabled"] = option.Enabled;

				jsonItems.Add(jsonItem);
			}
			json["Items"] = jsonItems;

			try {
				string sTempFile = App.AppDataPath + "\\OptionsOnRestart.json";
				if(File.Exists(sTempFile))
					File.Delete(sTempFile);
				File.WriteAllText(sTempFile, json.ToString());

				var startInfo = new System.Diagnostics.ProcessStartInfo(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName, "-process=\"" + sTempFile + "\"");
				startInfo.Verb = "runas";

				// Stored before starting so the exit handler resets exactly the options that were
				// handed over.
				lstOptionsSentToAdmin = listOptions;
				var process = System.Diagnostics.Process.Start(startInfo);

				//have to hook up to ExitProcess since this doesn't seem to be the right way
				//https://stackoverflow.com/questions/7509247/process-exited-event
				process.EnableRaisingEvents = true;
				process.Exited += Process_Exited;
			} catch(Exception ex) {
				Log.e(TAG, "RestartAsAdminForOptions()", ex);
			}
		}

		/// <summary>
		/// Runs when the elevated process exits. When it exited with 0, it marks the options it was
		/// handed as applied; other options keep their pending changes.
		/// </summary>
		private void Process_Exited(object sender, EventArgs e) {
			Log.d(TAG, "Process_Exited()");

			// A nonzero exit code leaves every handed-over option marked as changed.
			if(((System.Diagnostics.Process)sender).ExitCode != 0)
				return;

			foreach(DebloatOption option in lstOptionsSentToAdmin)
				option.ResetChanged();

			//this call is important to update the overall status after the changes have been confirmed
			CheckForPendingChanges();
		}

		protected virtual void OnDebloatOptionInfo(DebloatOption option) {
			if(option == null) {
				Log.e(TAG, "OnDebloatOptionInfo() Invalid option");
				return;
			}

			Log.d(TAG, "OnDebloatOptionInfo() " + option?.ToString());

			if(!string.IsNullOrWhiteSpace(option.Url))
				Utility.LaunchBrowserURL(option.Url);
			else
				Log.d(TAG, "OnDebloatOptionInfo() No url specified");
		}

		public void DoItAll() {
			Log.d(TAG, "DoItAll() START");

			if(DialogPrompt.Show(App.GetString("DoItAllPrompt"), DialogPrompt.PromptType.YesNo) == DialogPrompt.PromptResult.Yes) {
				Log.d(TAG, "DoItAll() Prompt confirmed");

				//apply changes to all
				List<DebloatOption> listOptions = DebloatOption.GetAllOptions();
				List<DebloatOption> listChanged = new List<DebloatOption>();
				foreach(DebloatOption option in listOptions) {
					// Works on the options of every tab except "Startup", turning on only those
					// that are off.
					if(!string.Equals(option.Tab, "Startup") && !option.Enabled) {
						option.Enabled = true;
						listChanged.Add(option);
					}
				}

				Log.d(TAG, "DoItAll() " + listChanged.Count + " changed options");
				// The page lists its own options, so it reloads them once they were applied here.
				if(listChanged.Count > 0 && Apply(listChanged))
					RefreshDebloatOptions();
			} else {
				Log.d(TAG, "DoItAll() Prompt canceled");
			}

			Log.d(TAG, "DoItAll() END");
		}

		public void RefreshDebloatOptions() {
			Log.d(TAG, "RefreshDebloatOptions()");

			string sTab = null;
			// The tab is taken from the first option; with a null or empty list sTab stays null
			// and LoadDebloatOptions returns, leaving DebloatOptions null.
			if(DebloatOptions != null && DebloatOptions.Count > 0)
				sTab = DebloatOptions[0].Tab;
			// Clearing is required, since LoadDebloatOptions only loads into a null list.
			DebloatOptions = null;

			LoadDebloatOptions(sTab);
		}

		protected void SettingsListItemContextMenuOpening(object sender, ContextMenuEventArgs e) {
			Log.d(TAG, "SettingsListItemContextMenuOpening()");
        }
    }
}
