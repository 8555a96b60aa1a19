/*
 * Abstract WPF page that raises PropertyChanged for subclasses and routes Loaded and Unloaded to
 * the overridable OnLoaded and OnUnloaded. Subclasses must supply SelfUri.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace WinDebloat.Pages {
	public abstract class BasePage: Page, INotifyPropertyChanged {
		private const string TAG_STATIC = "BasePage";
		private string TAG = TAG_STATIC;

		public event PropertyChangedEventHandler PropertyChanged;

		public Window ParentWindow => Window.GetWindow(this);
		protected abstract Uri SelfUri { get; }

		//===

		public BasePage() {
			// Appends the runtime type, so a settings page ends up with a tag such as
			// "BasePage:SettingsAdsPage".
			TAG += ":" + GetType().Name;

			Loaded += BasePage_Loaded;
			Unloaded += BasePage_Unloaded;
		}

		protected void BasePage_Loaded(object sender, RoutedEventArgs e) {
			OnLoaded();
		}

		protected void BasePage_Unloaded(object sender, RoutedEventArgs e) {
			OnUnloaded();
		}

		protected void OnPropertyChanged(string sProperty) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(sProperty));
		}

		protected virtual void OnLoaded() {
		}

		protected virtual void OnUnloaded() {
		}
	}
}
