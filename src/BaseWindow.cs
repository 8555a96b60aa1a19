/*
 * Base class for the app's windows. It logs load and unload under a tag for each window type,
 * raises PropertyChanged for data bindings, and provides command handlers that custom title-bar
 * buttons can bind to for minimize, maximize or restore, close and the system menu.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using WinDebloat.Helpers;

namespace WinDebloat
{
    public class BaseWindow : Window, INotifyPropertyChanged
    {
        const string TAG_STATIC = "BaseWindow";
        string TAG = TAG_STATIC;

        public BaseWindow()
        {
            // GetType returns the runtime type, so a derived MainWindow logs as
            // "BaseWindow:MainWindow".
            TAG = TAG + ":" + this.GetType().Name;
            this.Loaded += BaseWindow_Loaded;
            this.Unloaded += BaseWindow_Unloaded;
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            OnLoaded();
        }

        private void BaseWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            OnUnloaded();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string sProperty)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(sProperty));
            }
        }

        /// <summary>
        /// Hooks for subclasses, called from the Loaded and Unloaded handlers. An override that
        /// skips the base call loses the log line.
        /// </summary>
        protected virtual void OnLoaded()
        {
            Log.d(TAG, "OnLoaded()");
        }

        protected virtual void OnUnloaded()
        {
            Log.d(TAG, "OnUnloaded()");
        }

        protected void CommandBinding_MinimizeWindow_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        protected void CommandBinding_CloseWindow_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        protected void CommandBinding_MaximizeWindow_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Toggles the window: a maximized window is restored, and any other state is
            // maximized.
            if (WindowState == WindowState.Maximized)
            {
                SystemCommands.RestoreWindow(this);
            }
            else
            {
                SystemCommands.MaximizeWindow(this);
            }
        }

        protected void CommandBinding_ShowSystemMenuCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The mouse position is relative to the window and is converted to screen coordinates,
            // which ShowSystemMenu expects.
            Point p = this.PointToScreen(Mouse.GetPosition(this));
            SystemCommands.ShowSystemMenu(this, p);
        }

        protected void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Every command bound to this handler is always enabled.
            e.CanExecute = true;
        }
    }
}
