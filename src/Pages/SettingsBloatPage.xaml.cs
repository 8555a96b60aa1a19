/*
 * Settings page for the "Bloat" tab, which the main window navigates to through NAVIGATE_URI.
 * Every load hands TabName to the base class, which fills the option list and attaches its
 * watchers only while the list is still null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WinDebloat.Helpers;
using WinDebloat.Dialogs;

namespace WinDebloat.Pages {
	/// <summary>
	/// Interaction logic for SettingsBloatPage.xaml
	/// </summary>
	public partial class SettingsBloatPage: BaseSettingsPage {
		private const string TAG = "SettingsBloatPage";

		#region Properties

		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingsBloatPage.xaml", UriKind.Relative);
        protected override Uri SelfUri { get { return NAVIGATE_URI; } }

        protected override ItemsControl ItemControl {
            get { return SettingsItems; }
        }

        /// <summary>
        /// Matched against each option's Tab by the base class lookup; "Bloat" options appear on
        /// this page.
        /// </summary>
        private string TabName = "Bloat";

		#endregion

		//===

		public SettingsBloatPage() {
			InitializeComponent();
		}

		#region Page event handlers

		protected override void OnLoaded() {
			base.OnLoaded();
			LoadDebloatOptions(TabName);
		}

		#endregion
	}
}
