/*
 * Settings page for the "Startup" tab. It exposes its XAML address for navigation through
 * NAVIGATE_URI and SelfUri, and its SettingsItems control through ItemControl. On load it runs the
 * base handling first, then passes its tab name to LoadDebloatOptions.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WinDebloat.Pages
{
    /// <summary>
    /// Interaction logic for SettingsStartupPage.xaml
    /// </summary>
    public partial class SettingsStartupPage : BaseSettingsPage
    {
        private const string TAG = "SettingsStartupPage";

        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingsStartupPage.xaml", UriKind.Relative);
        protected override Uri SelfUri { get { return NAVIGATE_URI; } }

        protected override ItemsControl ItemControl { get { return SettingsItems; } }

        private string TabName = "Startup";

        public SettingsStartupPage() : base()
        {
            InitializeComponent();
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            LoadDebloatOptions(TabName);
        }
    }
}
