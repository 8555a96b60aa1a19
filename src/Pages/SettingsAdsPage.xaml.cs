/*
 * Settings page for the "Ads" tab, which the main window loads into its frame through
 * NAVIGATE_URI. On each load it asks the base class for that tab's options; the base class fills
 * the list only the first time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WinDebloat.Helpers;
using WinDebloat.Dialogs;

namespace WinDebloat.Pages {
	/// <summary>
	/// Interaction logic for SettingsAdsPage.xaml
	/// </summary>
	public partial class SettingsAdsPage: BaseSettingsPage {
		private const string TAG = "SettingsAdsPage";

		#region Properties

		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingsAdsPage.xaml", UriKind.Relative);
		protected override Uri SelfUri { get { return NAVIGATE_URI; } }

		protected override ItemsControl ItemControl
		{
			get { return SettingsItems; }
		}

		/// <summary>
		/// Passed to LoadDebloatOptions on every load; the base class reloads only after
		/// RefreshDebloatOptions clears its list.
		/// </summary>
		private string TabName = "Ads";

		#endregion

		//===

		public SettingsAdsPage() {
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
