using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;

using WinDebloat.Helpers;

using Debug = System.Diagnostics.Debug;

namespace WinDebloat.Pages
{
    public partial class SettingsItemsPage : BaseSettingsPage
    {
        private const string TAG = "SettingsGroupListPage";
        private string TabName = "Items";
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingsItemsPage.xaml", UriKind.Relative);

        protected override Uri SelfUri => NAVIGATE_URI;
        protected override ItemsControl ItemControl => SettingsItems;

        public SettingsItemsPage() : base()
        {
            this.InitializeComponent();
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            LoadDebloatOptions(TabName);
        }

        /// <summary>
        /// Returns the deBloat options of all tabs except the Startup tab
        /// </summary>
        /// <param name="sTab">Not used; options of all tabs are returned</param>
        /// <returns>List of <see cref="DebloatOption"/> or null</returns>
        protected override List<DebloatOption> GetOptionsByTab(string sTab)
        {
            var debloatOptions = base.GetOptionsByTab(null);
            if (debloatOptions != null)
            {
                // Walk backwards so that RemoveAt only shifts entries already checked and no
                // option is skipped.
                for (int i = debloatOptions.Count - 1; i >= 0; i--)
                {
                    // The match ignores case, so any casing of "Startup" is dropped.
                    if (string.Equals(debloatOptions[i].Tab, "Startup", StringComparison.InvariantCultureIgnoreCase))
                    {
                        debloatOptions.RemoveAt(i);
                    }
                }
            }
            return debloatOptions;
        }

        /// <summary>
        /// Loads the DeBloat Options for the specified tab
        /// </summary>
        /// <param name="sTab">Name of a tab to get deBloat options for</param>
        protected override void LoadDebloatOptions(string sTab)
        {
            base.LoadDebloatOptions(sTab);

            // WPF turns virtualization off for grouped lists unless this is set, which would
            // realize every item at once.
            VirtualizingPanel.SetIsVirtualizingWhenGrouping(ItemControl, true);
            // FindResource throws if "ListGroupTextExpander" cannot be found.
            ItemControl.GroupStyle.Add((GroupStyle)FindResource("ListGroupTextExpander"));
            // grouping
            var view = new CollectionViewSource();
            // Each distinct Tab value becomes one expandable group.
            var groupDescription = new PropertyGroupDescription("Tab");
            view.Source = DebloatOptions;
            view.GroupDescriptions.Add(groupDescription);

            // A binding whose source is a CollectionViewSource yields its grouped View, not the
            // raw list.
            var binding = new Binding();
            binding.Source = view;

            System.Windows.Data.BindingOperations.SetBinding(ItemControl,
                ItemsControl.ItemsSourceProperty,
                binding);
        }
    }
}
