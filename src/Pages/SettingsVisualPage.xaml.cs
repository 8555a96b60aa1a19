/*
 * Settings page for the "Visual" tab. It exposes its XAML address for navigation through
 * NAVIGATE_URI and SelfUri, and its SettingsItems control through ItemControl. On load it runs the
 * base handling first, then passes its tab name to LoadDebloatOptions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WinDebloat.Pages
{
    /// <summary>
    /// Interaction logic for SettingsVisualPage.xaml
    /// </summary>
    public partial class SettingsVisualPage : BaseSettingsPage
    {
        private const string TAG = "SettingsVisualPage";

        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingsVisualPage.xaml", UriKind.Relative);
        protected override Uri SelfUri { get { return NAVIGATE_URI; } }

        protected override ItemsControl ItemControl { get { return SettingsItems; } }

        private string TabName = "Visual";

        public SettingsVisualPage() : base()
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
