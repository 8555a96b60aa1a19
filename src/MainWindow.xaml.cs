/*
 * Hosts five frames, each navigated on load to one settings page, and applies the toolbar buttons
 * to whichever page sits in the selected tab. CurrentPage resolves that page on each call, so the
 * buttons act on the tab visible at click time. Each frame's Navigated handler subscribes the
 * window to its page's PropertyChanged, and the window passes IsChangePending notices on as its
 * own. IsChangePending then reads the selected page, so a notice from a page in a hidden tab still
 * makes bindings re-read the visible page's state.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using WinDebloat.Helpers;
using WinDebloat.Pages;

namespace WinDebloat {
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : BaseWindow {
		private const string TAG = "MainWindow";

		#region Properties

		public ICommand OpenDataFolderCommand { get; set; }

		public ICommand OnToggleLogCommand { get; set; }

		public string VersionInfo => App.GetString("VersionInfo", App.BuildNumber.ToString(), null, null);

		public BaseSettingsPage CurrentPage {
			get {
				// Null when the selected tab's content is not a Frame, or when the frame holds
				// nothing or another page type; every caller below checks for null.
				return (MainTabControl.SelectedContent as Frame)?.Content as BaseSettingsPage;
			}
		}

		public bool IsChangePending {
			get {
				// Comparing with true maps a missing page to false.
				return CurrentPage?.IsChangePending == true;
			}
		}

		#endregion

		//===

		public MainWindow() {
			InitializeComponent();

			OpenDataFolderCommand = new FunctionCommand(delegate { OnOpenDataFolder(); });
			OnToggleLogCommand = new FunctionCommand(delegate { OnToggleLog(); });

			// Bindings in the window's markup resolve against this window's commands and
			// properties.
			DataContext = this;
		}

		#region Window event handlers

		protected override void OnLoaded() {
			Log.d(TAG, "OnLoaded()");
			// Navigation completes later; each frame's Navigated handler, not this method, wires
			// up the page it loads.
			FrameItems.Navigate(SettingsItemsPage.NAVIGATE_URI);
			FrameVisual.Navigate(SettingsVisualPage.NAVIGATE_URI);
			FrameBloat.Navigate(SettingsBloatPage.NAVIGATE_URI);
			FrameAds.Navigate(SettingsAdsPage.NAVIGATE_URI);
			FrameStartup.Navigate(SettingsStartupPage.NAVIGATE_URI);
		}

		#endregion

		private void OnOpenDataFolder() {
			Log.d(TAG, "OnOpenDataFolder()");
			System.Diagnostics.Process.Start("explorer.exe", App.AppDataPath);
		}

		private void OnToggleLog() {
			// Logging is on while the change is logged, whichever way it goes.
			bool bEnabled = !Log.Enabled;
			Log.Enabled = true;
			Log.d(TAG, "OnToggleLog() Log.Enabled=" + bEnabled);
			Log.Enabled = bEnabled;
		}

		private void ButtonSelectAll_Click(object sender, RoutedEventArgs e) {
			Log.d(TAG, "ButtonSelectAll_Click()");

			BaseSettingsPage currentPage = CurrentPage;
			if(currentPage != null) {
				// Only Enabled flags change here; nothing runs until Apply, and the page's own
				// watcher updates its pending flag.
				foreach(DebloatOption option in currentPage.DebloatOptions)
					option.Enabled = true;
			}
		}

		private void ButtonSelectNone_Click(object sender, RoutedEventArgs e) {
			Log.d(TAG, "ButtonSelectNone_Click()");

			BaseSettingsPage currentPage = CurrentPage;
			if(currentPage != null) {
				foreach(DebloatOption option in currentPage.DebloatOptions)
					option.Enabled = false;
			}
		}

		private void ButtonApply_Click(object sender, RoutedEventArgs e) {
			Log.d(TAG, "ButtonApply_Click()");
			BaseSettingsPage currentPage = CurrentPage;
			// Applies only the options whose IsChanged is set, both newly enabled and newly
			// disabled.
			currentPage?.Apply();
		}

		private void ButtonAbout_Click(object sender, RoutedEventArgs e) {
			Log.d(TAG, "ButtonAbout_Click()");
			Utility.LaunchBrowserURL(App.AboutURL);
		}

		private void ButtonDoItAll_Click(object sender, RoutedEventArgs e) {
			Log.d(TAG, "ButtonDoItAll_Click()");

			BaseSettingsPage currentPage = CurrentPage;
			currentPage?.DoItAll();
		}

		private void FrameVisual_Navigated(object sender, NavigationEventArgs e) {
			// All five Navigated handlers are identical; the page type check skips non-settings
			// content.
			if(e.Content is BaseSettingsPage)
				AddIsChangePendingNotification(e.Content as BaseSettingsPage);
		}

		private void FrameBloat_Navigated(object sender, NavigationEventArgs e) {
			if(e.Content is BaseSettingsPage)
				AddIsChangePendingNotification(e.Content as BaseSettingsPage);
		}

		private void FrameAds_Navigated(object sender, NavigationEventArgs e) {
			if(e.Content is BaseSettingsPage)
				AddIsChangePendingNotification(e.Content as BaseSettingsPage);
		}

		private void FrameStartup_Navigated(object sender, NavigationEventArgs e) {
			if(e.Content is BaseSettingsPage)
				AddIsChangePendingNotification(e.Content as BaseSettingsPage);
		}

		private void FrameItems_Navigated(object sender, NavigationEventArgs e) {
			if(e.Content is BaseSettingsPage)
				AddIsChangePendingNotification(e.Content as BaseSettingsPage);
		}

		private void AddIsChangePendingNotification(BaseSettingsPage page) {
			if(page == null)
				return;

			// Removing first keeps one subscription if the same page instance is navigated to
			// again; removing an absent handler does nothing.
			page.PropertyChanged -= Page_PropertyChanged; //safety
			page.PropertyChanged += Page_PropertyChanged;
		}

		private void Page_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			// Only IsChangePending is relayed; the window's getter then reads the selected page,
			// whichever page raised it.
			if(string.Equals(e.PropertyName, nameof(IsChangePending)))
				OnPropertyChanged(nameof(IsChangePending));
		}
	}
}
