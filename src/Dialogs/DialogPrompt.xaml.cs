/*
 * Shows a modal prompt window with a set of buttons, up to three check options above and three
 * below, up to two combo boxes and an optional link, all driven by a ShowParameters object. The
 * static Show overloads pack their arguments into ShowParameters. Show(ShowParameters) copies them
 * onto a new window, assigns Prompt last so its setter can lay out buttons and options through
 * UpdateButtons, and then runs ShowDialog. A button click, Escape or closing the window leaves a
 * DialogPromptResult in Result, which Show turns into the returned PromptResult, or into Error
 * when an exception is caught. Combo selections are written back into the parameters after the
 * window closes.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows.Navigation;
using WinDebloat.Helpers;
using System.Windows.Controls;
using System.Windows.Input;
using WinDebloat.Options;

namespace WinDebloat.Dialogs
{
    /// <summary>
    /// Interaction logic for DialogPrompt.xaml
    /// </summary>
    public partial class DialogPrompt : BaseWindow
    {
        private const string TAG = "DialogPrompt";

        /// <summary>
        /// Pairs the chosen PromptResult with the PromptType that was active. Button clicks and
        /// Escape store it in Result, and Show builds one for a window closed without either.
        /// </summary>
        public class DialogPromptResult
        {
            public PromptType Prompt;
            public PromptResult Result = PromptResult.OK;

            public DialogPromptResult(PromptType prompt, PromptResult result)
            {
                Prompt = prompt;
                Result = result;
            }
        }

        /// <summary>
        /// One check option slot. The dialog keeps the very instances from the caller's list, so
        /// any change to Value is seen through that list, and ID is never read here.
        /// </summary>
        public class CheckOption
        {
            public long ID { get; set; }
            public string Text { get; set; }
            public bool Value { get; set; }

            public CheckOption(long lID, string sText, bool bValue)
            {
                ID = lID;
                Text = sText;
                Value = bValue;
            }
        }

        /// <summary>
        /// Full set of inputs for Show(ShowParameters). ComboOptionSelected and
        /// ComboOptionSelected2 also act as outputs, because Show overwrites them with the window's
        /// values after it closes.
        /// </summary>
        public class ShowParameters
        {
            public string Title;
            public string Message;
            public string Submessage;
            public PromptType Prompt;
            public List<CheckOption> CheckOptions;
            public List<CheckOption> CheckOptionsBottom;
            public Window ParentWindow;

            public string URLText;
            public string URLLink;
            public bool CreateLinks;

            public object ComboOptions;
            public DataTemplate ComboItemTemplate;
            public object ComboOptionSelected;
            public string ComboDescription;
            public string ComboSideButton;
            public EventHandler ComboSideButtonCallback;
            public object ComboOptions2;
            public DataTemplate ComboItemTemplate2;
            public object ComboOptionSelected2;
            public string ComboDescription2;

            public string CustomButtonText1;
            public string CustomButtonText2;
            public string CustomButtonText3;

            /// <summary>
            /// Width 0 keeps the window's own width, a positive value sets it, and -1 sizes width
            /// to content. Height defaults to -1, so unless it is changed the height follows the
            /// content.
            /// </summary>
            public int Width = 0;
            public int Height = -1;
            public bool AllowResize = false;

            /// <summary>
            /// The do-not-prompt-again check before showing and the save after a click both need
            /// ShowDoNotPromptAgain true and a non-empty preference name.
            /// </summary>
            public bool ShowDoNotPromptAgain;
            public string DoNotPromptAgainPrefName;
        }

        /// <summary>
        /// Error is returned only when Show catches an exception before a result exists. The
        /// CustomButton values come from the three buttons in Custom mode.
        /// </summary>
        public enum PromptResult
        {
            Error,
            OK,
            Cancel,
            Yes,
            No,
            CustomButton1,
            CustomButton2,
            CustomButton3,
        }

        /// <summary>
        /// Selects the button set that UpdateButtons builds. Custom takes its labels from
        /// CustomButtonText1 to CustomButtonText3.
        /// </summary>
        public enum PromptType
        {
            OK,
            OKCancel,
            YesNo,
            YesNoCancel,
            Custom,
        }

        private PromptType _Prompt = PromptType.OK;
        /// <summary>
        /// The setter rebuilds the buttons, check options and combo visibility through
        /// UpdateButtons, so every value that method reads must be assigned before Prompt is set.
        /// </summary>
        public new PromptType Prompt
        {
            get { return _Prompt; }
            set { _Prompt = value; OnPropertyChanged("Prompt"); UpdateButtons(); }
        }
        /// <summary>
        /// Null until a button is clicked or Escape is pressed. Show replaces null with
        /// GetDefaultResult after the window closes.
        /// </summary>
        public DialogPromptResult Result { get; set; }
        public string Text { get; set; }
        public string URLText { get; set; }
        public string URLLink { get; set; }
        public string Subtext { get; set; }

        // button titles
        public string Button1Text { get; set; }
        public string Button2Text { get; set; }
        public string Button3Text { get; set; }

        // what happens when you click each button (eg: you click button 1, then OK should be returned to caller)
        public PromptResult Button1Result { get; set; }
        public PromptResult Button2Result { get; set; }
        public PromptResult Button3Result { get; set; }

        // button visibility, all should be controlled with Prompt attribute
        public Visibility Button1Visibility { get; set; }
        public Visibility Button2Visibility { get; set; }
        public Visibility Button3Visibility { get; set; }

        // check options (hidden by default, gets enabled when CheckOptions is set)
        public List<CheckOption> CheckOptions;
        public List<CheckOption> CheckOptionsBottom;
        public CheckOption CheckOption1 { get; set; }
        public CheckOption CheckOption2 { get; set; }
        public CheckOption CheckOption3 { get; set; }
        public CheckOption CheckOptionBottom1 { get; set; }
        public CheckOption CheckOptionBottom2 { get; set; }
        public CheckOption CheckOptionBottom3 { get; set; }
        public Visibility CheckOptionVisibility { get; set; } = Visibility.Collapsed;
        public Visibility CheckOption1Visibility { get; set; } = Visibility.Collapsed;
        public Visibility CheckOption2Visibility { get; set; } = Visibility.Collapsed;
        public Visibility CheckOption3Visibility { get; set; } = Visibility.Collapsed;
        public Visibility CheckOptionBottomVisibility { get; set; } = Visibility.Collapsed;
        public Visibility CheckOptionBottom1Visibility { get; set; } = Visibility.Collapsed;
        public Visibility CheckOptionBottom2Visibility { get; set; } = Visibility.Collapsed;
        public Visibility CheckOptionBottom3Visibility { get; set; } = Visibility.Collapsed;

        // combo option (itemtemplate is used to define item's layout if the objects in ComboOptions itemsource are not strings)
        public object ComboOptions { get; set; }
        public object ComboOptionSelected { get; set; }
        public DataTemplate ComboItemTemplate { get; set; }
        public string ComboDescription { get; set; }
        public string ComboSideButton { get; set; }
        public EventHandler ComboSideButtonCallback { get; set; }
        public object ComboOptions2 { get; set; }
        public object ComboOptionSelected2 { get; set; }
        public DataTemplate ComboItemTemplate2 { get; set; }
        public string ComboDescription2 { get; set; }
        public Visibility ComboOptionVisibility { get; set; } = Visibility.Collapsed;
        public Visibility ComboOptionVisibility2 { get; set; } = Visibility.Collapsed;
        /// <summary>
        /// Worked out on each read from ComboSideButton: null, empty or whitespace text hides the
        /// side button.
        /// </summary>
        public Visibility ComboSideButtonVisibility
        {
            get
            {
                if (string.IsNullOrWhiteSpace(ComboSideButton))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        // custom buttons
        public string CustomButtonText1 { get; set; }
        public string CustomButtonText2 { get; set; }
        public string CustomButtonText3 { get; set; }

        // hyperlink settings
        public bool CreateLinks { get; set; }

        // 'do not prompt again' support
        // sets preferences to not show window again if user clicks OK/Yes (this option is not in results)
        public bool ShowDoNotPromptAgain
        {
            get { return (bool)GetValue(ShowDoNotPromptAgainProperty); }
            set { SetValue(ShowDoNotPromptAgainProperty, value); }
        }
        /// <summary>
        /// Copied from ShowParameters in Show, and checked again by CheckDoNotPromptAgainSave
        /// before anything is saved.
        /// </summary>
        public static readonly DependencyProperty ShowDoNotPromptAgainProperty =
            DependencyProperty.Register("ShowDoNotPromptAgain",
                typeof(bool),
                typeof(DialogPrompt),
                new PropertyMetadata(false));
        /// <summary>
        /// The user's choice, read only by CheckDoNotPromptAgainSave after a button click. Escape
        /// does not reach that method.
        /// </summary>
        public bool DoNotPromptAgain
        {
            get { return (bool)GetValue(DoNotPromptAgainProperty); }
            set { SetValue(DoNotPromptAgainProperty, value); }
        }
        public static readonly DependencyProperty DoNotPromptAgainProperty =
            DependencyProperty.Register("DoNotPromptAgain",
                typeof(bool),
                typeof(DialogPrompt),
                new PropertyMetadata(false));
        /// <summary>
        /// Set only from ShowParameters inside Show. It is the key passed to the get and set
        /// preference helpers.
        /// </summary>
        public string DoNotPromptAgainPrefName 
        { get; private set; }




        public DialogPrompt()
        {
            InitializeComponent();

            // Bindings in the window's markup resolve against this instance's own properties.
            this.DataContext = this;
        }

        /// <summary>
        /// Runs from the Prompt setter, so it sees whatever check option, combo and custom button
        /// values are set at that moment. It sets button labels, results and visibility for the
        /// prompt type, fills the check option slots, and decides whether each combo is visible.
        /// </summary>
        private void UpdateButtons()
        {
            switch (Prompt)
            {
                case PromptType.OK:
                    Button1Text = App.GetString("OK");
                    Button2Text = null;
                    Button3Text = null;
                    // Unused slots still get a result, Cancel, even though their buttons are
                    // collapsed.
                    Button1Result = PromptResult.OK;
                    Button2Result = PromptResult.Cancel;
                    Button3Result = PromptResult.Cancel;
                    Button1Visibility = Visibility.Visible;
                    Button2Visibility = Visibility.Collapsed;
                    Button3Visibility = Visibility.Collapsed;
                    break;
                case PromptType.OKCancel:
                    Button1Text = App.GetString("OK");
                    Button2Text = App.GetString("Cancel");
                    Button3Text = null;
                    Button1Result = PromptResult.OK;
                    Button2Result = PromptResult.Cancel;
                    Button3Result = PromptResult.Cancel;
                    Button1Visibility = Visibility.Visible;
                    Button2Visibility = Visibility.Visible;
                    Button3Visibility = Visibility.Collapsed;
                    break;
                case PromptType.YesNo:
                    Button1Text = App.GetString("Yes");
                    Button2Text = App.GetString("No");
                    Button3Text = null;
                    Button1Result = PromptResult.Yes;
                    Button2Result = PromptResult.No;
                    Button3Result = PromptResult.Cancel;
                    Button1Visibility = Visibility.Visible;
                    Button2Visibility = Visibility.Visible;
                    Button3Visibility = Visibility.Collapsed;
                    break;
                case PromptType.YesNoCancel:
                    Button1Text = App.GetString("Yes");
                    Button2Text = App.GetString("No");
                    Button3Text = App.GetString("Cancel");
                    Button1Result = PromptResult.Yes;
                    Button2Result = PromptResult.No;
                    Button3Result = PromptResult.Cancel;
                    Button1Visibility = Visibility.Visible;
                    Button2Visibility = Visibility.Visible;
                    Button3Visibility = Visibility.Visible;
                    break;
                // A button shows only when its text is non-empty. For example, texts "A", null and
                // "C" give visible buttons 1 and 3, which return CustomButton1 and CustomButton3.
                case PromptType.Custom:
                    Button1Text = CustomButtonText1;
                    Button2Text = CustomButtonText2;
                    Button3Text = CustomButtonText3;
                    Button1Result = PromptResult.CustomButton1;
                    Button2Result = PromptResult.CustomButton2;
                    Button3Result = PromptResult.CustomButton3;
                    // A label of a single space still counts as non-empty here and makes its
                    // button visible.
                    Button1Visibility = !string.IsNullOrEmpty(CustomButtonText1) ? Visibility.Visible : Visibility.Collapsed;
                    Button2Visibility = !string.IsNullOrEmpty(CustomButtonText2) ? Visibility.Visible : Visibility.Collapsed;
                    Button3Visibility = !string.IsNullOrEmpty(CustomButtonText3) ? Visibility.Visible : Visibility.Collapsed;
                    break;
            }

            // Only the first three entries are used. A list of two fills slots 1 and 2, leaves
            // slot 3 null and collapsed, and entries past the third are never shown.
            if (CheckOptions != null && CheckOptions.Count > 0)
            {
                CheckOption1 = CheckOptions.Count > 0 ? CheckOptions[0] : null;
                CheckOption2 = CheckOptions.Count > 1 ? CheckOptions[1] : null;
                CheckOption3 = CheckOptions.Count > 2 ? CheckOptions[2] : null;
                CheckOptionVisibility = Visibility.Visible;
                CheckOption1Visibility = CheckOption1 != null ? Visibility.Visible : Visibility.Collapsed;
                CheckOption2Visibility = CheckOption2 != null ? Visibility.Visible : Visibility.Collapsed;
                CheckOption3Visibility = CheckOption3 != null ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                CheckOptionVisibility = Visibility.Collapsed;
                CheckOption1Visibility = Visibility.Collapsed;
                CheckOption2Visibility = Visibility.Collapsed;
                CheckOption3Visibility = Visibility.Collapsed;
            }
            // The visibility members are plain auto-properties, so each change is announced by
            // name for bindings to pick up.
            OnPropertyChanged("CheckOptionVisibility");
            OnPropertyChanged("CheckOption1Visibility");
            OnPropertyChanged("CheckOption2Visibility");
            OnPropertyChanged("CheckOption3Visibility");

            // Same three-slot mapping for the bottom list, independent of the top one.
            if (CheckOptionsBottom != null && CheckOptionsBottom.Count > 0)
            {
                CheckOptionBottom1 = CheckOptionsBottom.Count > 0 ? CheckOptionsBottom[0] : null;
                CheckOptionBottom2 = CheckOptionsBottom.Count > 1 ? CheckOptionsBottom[1] : null;
                CheckOptionBottom3 = CheckOptionsBottom.Count > 2 ? CheckOptionsBottom[2] : null;
                CheckOptionBottomVisibility = Visibility.Visible;
                CheckOptionBottom1Visibility = CheckOptionBottom1 != null ? Visibility.Visible : Visibility.Collapsed;
                CheckOptionBottom2Visibility = CheckOptionBottom2 != null ? Visibility.Visible : Visibility.Collapsed;
                CheckOptionBottom3Visibility = CheckOptionBottom3 != null ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                CheckOptionBottomVisibility = Visibility.Collapsed;
                CheckOptionBottom1Visibility = Visibility.Collapsed;
                CheckOptionBottom2Visibility = Visibility.Collapsed;
                CheckOptionBottom3Visibility = Visibility.Collapsed;
            }
            OnPropertyChanged("CheckOptionBottomVisibility");
            OnPropertyChanged("CheckOptionBottom1Visibility");
            OnPropertyChanged("CheckOptionBottom2Visibility");
            OnPropertyChanged("CheckOptionBottom3Visibility");

            // A combo appears only when both its items and an item template exist. Show supplies a
            // template for BaseOption lists, so other item types need ComboItemTemplate set to
            // appear at all.
            if (ComboOptions != null && ComboItemTemplate != null)
            {
                ComboOptionVisibility = Visibility.Visible;
            }
            else
            {
                ComboOptionVisibility = Visibility.Collapsed;
            }

            if (ComboOptions2 != null && ComboItemTemplate2 != null)
            {
                ComboOptionVisibility2 = Visibility.Visible;
            }
            else
            {
                ComboOptionVisibility2 = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Result is stored before CheckDoNotPromptAgainSave, which reads it, and before Close,
        /// after which ShowDialog returns and Show reads Result.
        /// </summary>
        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            Result = new DialogPromptResult(Prompt, Button1Result);
            CheckDoNotPromptAgainSave();
            Close();
        }

        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            Result = new DialogPromptResult(Prompt, Button2Result);
            CheckDoNotPromptAgainSave();
            Close();
        }

        /// <summary>
        /// Button 3 is visible only in YesNoCancel mode, or in Custom mode when CustomButtonText3
        /// has text.
        /// </summary>
        private void Button3_Click(object sender, RoutedEventArgs e)
        {
            Result = new DialogPromptResult(Prompt, Button3Result);
            CheckDoNotPromptAgainSave();
            Close();
        }

        /// <summary>
        /// Keyboard input starts on the first button once the window has loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // give focus to button 1
            Button1.Focus();
        }

        /// <summary>
        /// The shorthand overloads chain down, passing null for everything not given. A null or
        /// empty title leaves the window's own title in place.
        /// </summary>
        public static PromptResult Show(string sMessage, PromptType prompt)
        {
            return Show(sMessage, null, prompt);
        }

        public static PromptResult Show(string sMessage, string sTitle, PromptType prompt)
        {
            return Show(sMessage, sTitle, prompt, null);
        }

        /// <summary>
        /// The local selection variable exists only to fill the ref parameter of the full overload.
        /// </summary>
        public static PromptResult Show(string sMessage, string sTitle, PromptType prompt, List<CheckOption> listCheckOptions)
        {
            object oComboOptionSelected = null;
            return Show(sMessage, sTitle, prompt, listCheckOptions, null, null, ref oComboOptionSelected, null, null, null, null);
        }
        
        /// <summary>
        /// Forces PromptType.Custom. For example, Show("Save?", "Save", "Discard") shows two
        /// buttons and returns CustomButton1 or CustomButton2, or Cancel on Escape or close.
        /// </summary>
        public static PromptResult Show(string sMessage, string sCustomButton1, string sCustomButton2 = null, string sCustomButton3 = null, string sTitle = null)
        {
            object oComboOptionSelected = null;
            return Show(sMessage, sTitle, PromptType.Custom, null, null, null, ref oComboOptionSelected, null, sCustomButton1, sCustomButton2, sCustomButton3);
        }

        /// <summary>
        /// The selection passed in becomes the window's starting ComboOptionSelected. On return,
        /// the ref variable holds the window's final value.
        /// </summary>
        public static PromptResult Show(string sMessage, string sTitle, PromptType prompt, List<CheckOption> listCheckOptions, object oComboOptions, DataTemplate oComboItemTemplate, ref object oComboOptionSelected, string sComboDescription)
        {
            return Show(sMessage, sTitle, prompt, listCheckOptions, oComboOptions, oComboItemTemplate, ref oComboOptionSelected, sComboDescription, null, null, null);
        }

        /// <summary>
        /// Packs all arguments into ShowParameters and copies ComboOptionSelected back through the
        /// ref parameter after Show returns. If an exception ends Show early, the copied value is
        /// still the one passed in.
        /// </summary>
        private static PromptResult Show(string sMessage, string sTitle, PromptType prompt, List<CheckOption> listCheckOptions, object oComboOptions, DataTemplate oComboItemTemplate, ref object oComboOptionSelected, string sComboDescription, 
            string sCustomButtonText1, string sCustomButtonText2, string sCustomButtonText3)
        {
            ShowParameters oParameters = new ShowParameters();
            oParameters.Message = sMessage;
            oParameters.Title = sTitle;
            oParameters.Prompt = prompt;
            oParameters.CheckOptions = listCheckOptions;
            oParameters.ComboOptions = oComboOptions;
            oParameters.ComboItemTemplate = oComboItemTemplate;
            oParameters.ComboOptionSelected = oComboOptionSelected;
            oParameters.ComboDescription = sComboDescription;
            oParameters.CustomButtonText1 = sCustomButtonText1;
            oParameters.CustomButtonText2 = sCustomButtonText2;
            oParameters.CustomButtonText3 = sCustomButtonText3;

            PromptResult oResult = Show(oParameters);
            oComboOptionSelected = oParameters.ComboOptionSelected;
            return oResult;
        }

        /// <summary>
        /// Besides returning the result, this changes parameters in place: Prompt may become
        /// Custom, missing item templates may be filled in, and both selections are overwritten
        /// after the window closes.
        /// </summary>
        public static PromptResult Show(ShowParameters parameters)
        {
            // Null parameters return OK without showing anything.
            if (parameters == null)
            {
                return PromptResult.OK;
            }

            // load do not prompt again if applicable
            if (parameters.ShowDoNotPromptAgain && !string.IsNullOrEmpty(parameters.DoNotPromptAgainPrefName) && GetDoNotPromptAgainPref(parameters.DoNotPromptAgainPrefName))
            {
                // A remembered choice replaces the window: OK for OK and OKCancel, Yes for YesNo
                // and YesNoCancel. A Custom prompt still falls through and shows the window.
                if (parameters.Prompt == PromptType.OK || parameters.Prompt == PromptType.OKCancel)
                {
                    return PromptResult.OK;
                }
                else if (parameters.Prompt == PromptType.YesNo || parameters.Prompt == PromptType.YesNoCancel)
                {
                    return PromptResult.Yes;
                }
            }

            // The window is created outside the try, so an exception from its constructor reaches
            // the caller instead of becoming Error.
            DialogPrompt me = new DialogPrompt();
            DialogPromptResult oResult = null;

            Log.d(TAG, "Show() \"" + parameters.Message + "\"");
            try
            {
                // Without an explicit ParentWindow, the application's main window is the candidate
                // owner.
                Window oParent = parameters.ParentWindow != null ? parameters.ParentWindow : App.CurrentApp.MainWindow;

                if (!string.IsNullOrEmpty(parameters.Title))
                {
                    me.Title = parameters.Title;
                }
                me.Text = parameters.Message;
                try
                {
                    // An owner is set only when the candidate is visible. With no owner, the
                    // dialog is centred on screen further down.
                    if (oParent != null && oParent.IsVisible)
                    {
                        me.Owner = oParent;
                    }
                }
                catch (Exception e1)
                {
                    // this may fail for unknown reasons in some cases
                    Log.e(TAG, "Show() Error setting owner", e1);
                }

                // auto-detect item template if not provided + options are a particular type
                if (parameters.ComboItemTemplate == null && parameters.ComboOptions != null)
                {
                    // Lists of BaseOption<long> or BaseOption<string> get the window's
                    // BaseOptionTemplate resource. Any other item type without a template leaves
                    // its combo hidden.
                    if (parameters.ComboOptions is IList<BaseOption<long>> || parameters.ComboOptions is IList<BaseOption<string>>)
                    {
                        parameters.ComboItemTemplate = me.Resources["BaseOptionTemplate"] as DataTemplate;
                    }
                }
                if (parameters.ComboItemTemplate2 == null && parameters.ComboOptions2 != null)
                {
                    if (parameters.ComboOptions2 is IList<BaseOption<long>> || parameters.ComboOptions2 is IList<BaseOption<string>>)
                    {
                        parameters.ComboItemTemplate2 = me.Resources["BaseOptionTemplate"] as DataTemplate;
                    }
                }

                // Custom text switches the prompt only when Prompt is still OK, the ShowParameters
                // default. With YesNo, for example, UpdateButtons ignores the custom texts.
                if (!string.IsNullOrWhiteSpace(parameters.CustomButtonText1) ||
                    !string.IsNullOrWhiteSpace(parameters.CustomButtonText2) ||
                    !string.IsNullOrWhiteSpace(parameters.CustomButtonText3))
                {
                    if (parameters.Prompt == PromptType.OK)
                    {
                        parameters.Prompt = PromptType.Custom;
                    }
                }

                if (me.Owner == null)
                {
                    me.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }

                // Every input is copied before Prompt, because its setter runs UpdateButtons
                // against these values. Setting Prompt earlier would lay out the window without
                // check options, combos or custom labels.
                me.CheckOptions = parameters.CheckOptions;
                me.CheckOptionsBottom = parameters.CheckOptionsBottom;
                me.ComboOptions = parameters.ComboOptions;
                me.ComboItemTemplate = parameters.ComboItemTemplate;
                me.ComboOptionSelected = parameters.ComboOptionSelected;
                me.ComboDescription = parameters.ComboDescription;
                me.ComboOptions2 = parameters.ComboOptions2;
                me.ComboItemTemplate2 = parameters.ComboItemTemplate2;
                me.ComboOptionSelected2 = parameters.ComboOptionSelected2;
                me.ComboDescription2 = parameters.ComboDescription2;
                me.CustomButtonText1 = parameters.CustomButtonText1;
                me.CustomButtonText2 = parameters.CustomButtonText2;
                me.CustomButtonText3 = parameters.CustomButtonText3;
                me.URLText = parameters.URLText;
                me.URLLink = parameters.URLLink;
                me.CreateLinks = parameters.CreateLinks;
                me.ShowDoNotPromptAgain = parameters.ShowDoNotPromptAgain;
                me.DoNotPromptAgainPrefName = parameters.DoNotPromptAgainPrefName;
                me.Subtext = parameters.Submessage;
                me.ComboSideButton = parameters.ComboSideButton;
                me.ComboSideButtonCallback = parameters.ComboSideButtonCallback;
                me.Prompt = parameters.Prompt;
                // Only positive sizes are applied, so 0 and -1 keep the window's own size.
                if (parameters.Width > 0)
                {
                    me.Width = parameters.Width;
                }
                if (parameters.Height > 0)
                {
                    me.Height = parameters.Height;
                }
                if (parameters.AllowResize)
                {
                    me.ResizeMode = ResizeMode.CanResize;
                }

                // sizetocontent must be used at this point
                bool bWidth = parameters.Width == -1;
                bool bHeight = parameters.Height == -1;
                // -1 selects content sizing per axis. Both at -1 gives WidthAndHeight, Width -1
                // alone gives Width, and Height -1 alone gives Height, so a default ShowParameters
                // sizes only height to content.
                if (bWidth && bHeight != false)
                {
                    me.SizeToContent = SizeToContent.WidthAndHeight;
                }
                else if (bWidth)
                {
                    me.SizeToContent = SizeToContent.Width;
                }
                else if (bHeight)
                {
                    me.SizeToContent = SizeToContent.Height;
                }

                // fix '<a href=xyz>' without specified url
                if (me.URLLink == null)
                {
                    me.URLLink = @"about:blank";
                }

                // show the window...
                me.ShowDialog();

                // result
                oResult = me.Result;

                // null = user closed form, (cancel result for yesno/okcancel and otherwise null)
                if (oResult == null)
                {
                    // For example, closing a YesNo prompt this way yields No, and closing an OK
                    // prompt yields OK.
                    oResult = GetDefaultResult(parameters.Prompt);
                }

                // The selections are copied back so that ShowParameters users, and through them
                // the ref overload, see the final values.
                parameters.ComboOptionSelected = me.ComboOptionSelected;
                parameters.ComboOptionSelected2 = me.ComboOptionSelected2;
            }
            catch (Exception e)
            {
                Log.e(TAG, "Show()", e);
            }

            // oResult is still null only when an exception was caught before a result was set.
            if (oResult == null)
            {
                return PromptResult.Error;
            }

            return oResult.Result;
        }

        /// <summary>
        /// As a tunnelling handler, it sees Escape before the focused control does. It closes with
        /// the same default as closing the window, for example Cancel for OKCancel, without saving
        /// the do-not-prompt-again choice. Marking the event handled keeps the key from reaching
        /// that control.
        /// </summary>
        private void AcrylicWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // escape, treat as cancel
            if (e.Key == Key.Escape)
            {
                Result = GetDefaultResult(Prompt);
                Close();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Result used when no button chose one: OK for OK, No for YesNo, and Cancel for every
        /// other prompt type, including Custom.
        /// </summary>
        private static DialogPromptResult GetDefaultResult(PromptType prompt)
        {
            DialogPromptResult oResult = null;
            switch (prompt)
            {
                case PromptType.OK:
                    oResult = new DialogPromptResult(prompt, PromptResult.OK);
                    break;
                case PromptType.OKCancel:
                    oResult = new DialogPromptResult(prompt, PromptResult.Cancel);
                    break;
                case PromptType.YesNo:
                    oResult = new DialogPromptResult(prompt, PromptResult.No);
                    break;
                case PromptType.YesNoCancel:
                    oResult = new DialogPromptResult(prompt, PromptResult.Cancel);
                    break;
                case PromptType.Custom:
                    oResult = new DialogPromptResult(prompt, PromptResult.Cancel);
                    break;
                default:
                    oResult = new DialogPromptResult(prompt, PromptResult.Cancel);
                    break;
            }

            return oResult;
        }

        /// <summary>
        /// Passes the link's URI text to Utility.LaunchBrowserURL and marks the event handled so it
        /// stops routing.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Log.d(TAG, "Hyperlink_RequestNavigate()");
            Utility.LaunchBrowserURL(e.Uri.ToString());
            e.Handled = true;
        }

        /// <summary>
        /// While sizing to both dimensions, if the content grid ends up more than 2 pixels narrower
        /// or shorter than the window, the current width is pinned and only height keeps following
        /// content. For example, a 400-wide window around a 380-wide grid gets MinWidth 400 and
        /// switches to Height mode.
        /// </summary>
        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (SizeToContent == SizeToContent.WidthAndHeight)
            {
                Grid oGrid = sender as Grid;
                if (oGrid.ActualWidth < (this.ActualWidth - 2) || oGrid.ActualHeight < (this.ActualHeight - 2))
                {
                    Log.d(TAG, "Grid_SizeChanged() Grid too small with WidthAndHeight mode, adjusting");
                    this.MinWidth = this.ActualWidth;
                    this.SizeToContent = SizeToContent.Height;
                }
            }
        }

        private void BaseDialog_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Saves only when the option is shown and ticked, a result and a preference name exist,
        /// and the user picked OK or Yes. No, Cancel and custom buttons never save it.
        /// </summary>
        private void CheckDoNotPromptAgainSave()
        {
            if (DoNotPromptAgain && ShowDoNotPromptAgain && Result != null && !string.IsNullOrEmpty(DoNotPromptAgainPrefName))
            {
                if (Result.Result == PromptResult.OK || Result.Result == PromptResult.Yes)
                {
                    SetDoNotPromptAgainPref(DoNotPromptAgainPrefName, true);
                }
            }
        }

        private static void SetDoNotPromptAgainPref(string sDoNotPromptAgainPrefName, bool bValue)
        {
        }

        private static bool GetDoNotPromptAgainPref(string sDoNotPromptAgainPrefName)
        {
            return false;
        }

        /// <summary>
        /// Calls the caller's callback with this window as sender while the dialog is still open.
        /// With no callback set, the click has no other effect.
        /// </summary>
        private void ButtonComboSide_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonComboSide_Click()");

            if (ComboSideButtonCallback != null)
            {
                ComboSideButtonCallback(this, new EventArgs());
            }
        }
    }
}
