/*
 * Starts a single-instance desktop app and handles its command-line modes. OnStartup reads
 * switches that apply debloat options from a JSON file, launch a utility elevated, or send Exit to
 * a running instance over a named pipe, and then either shuts down or calls Initialize. Initialize
 * claims a named mutex keyed by an instance ID, creates the per-user data folder, starts a
 * background pipe listener and loads the string resources. The pipe name and instance ID are
 * GUID-based values saved under the current user's registry key, so later launches for the same
 * user read the same names and can reach each other. Pipe messages are read on a worker task and
 * handled on the UI thread, and OnExit stops the listener before it releases the mutex.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using WinDebloat.Dialogs;
using WinDebloat.Helpers;

namespace WinDebloat
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private const string TAG = "App";
        /// <summary>
        /// Values sent as a single int over the app pipe. The listener uses -1, which is outside
        /// this enum, to mean that no message was read.
        /// </summary>
        public enum AppMessage
        {
            None = 0,
            Exit = 1
        }

        private const string DATETIME_FORMAT_CL = "yyyy-MM-dd HH:mm:ss";
        private const string DATETIME_FORMAT_CL_MILLISECONDS = "yyyy-MM-dd HH:mm:ss.fff";

        // Pipes
        SellazaPipeHelper PipeListenerApp = new SellazaPipeHelper();
        /// <summary>
        /// Task for the pipe read that is waiting now. Each completed read starts a new task, so
        /// this field is replaced after every message.
        /// </summary>
        Task<AppMessage> PipeListenerAppTask = null;
        /// <summary>
        /// Set by StopPipeListener and read by the listener task and its continuation, so the
        /// receive loop stops starting new reads.
        /// </summary>
        bool PipeListenerCancel = false;

        // App Mutex
        Mutex AppMutex;
        // False when this instance runs on, or quits, without owning AppMutex
        bool AppMutexOwned = true;
        /// <summary>
        /// Set from an appinstanceid= argument. While it is null, the AppInstanceID getter falls
        /// back to the registry.
        /// </summary>
        string _AppInstanceID = null;

        /// <summary>
        /// Set only on the process= path after Exit has been sent to the running instance, so
        /// Initialize can go on even while the old instance still holds the mutex.
        /// </summary>
        bool IgnoreMutexFailure = false;

        // Language dictionaries
        ResourceDictionary DictionaryLanguage;
        /// <summary>
        /// The strings dictionary merged from the app's own resources, found once by
        /// LoadLanguage(string). DictionaryLanguage is a separate dictionary added on top of it for
        /// a different locale.
        /// </summary>
        ResourceDictionary DictionaryBaseLanguage;

        /// <summary>
        /// Per-user local application data folder. Initialize creates it when it is missing.
        /// </summary>
        public static string AppDataPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TalreLia");
            }
        }

        public static string AppPath
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        public static string AppExeWithPath
        {
            get
            {
                return Process.GetCurrentProcess().MainModule.FileName;
            }
        }

        public static string UtilitiesPath
        {
            get
            {
                return Path.Combine(AppPath, "Utilities");
            }
        }

        public static string LogFile
        {
            get
            {
                return ("log.txt");
            }
        }

        private static int _BuildNumber = 0;
        public static int BuildNumber
        {
            get
            {
                if (_BuildNumber == 0)
                {
                    Version version = null;
                    version = Assembly.GetExecutingAssembly().GetName().Version;
                    _BuildNumber = version.Major * 1000 + version.Build;
                }
                return _BuildNumber;
            }
        }

        public static App CurrentApp
        {
            // Null when Current is not an App.
            get { return Current as App; }
        }

        public static bool IsAdminMode
        {
            get
            {
                // IsInRole checks the current token, so a process that is not elevated under UAC
                // reports false even for a member of Administrators.
                WindowsPrincipal windowsPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                return windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        public static string RegistryAppPath
        {
            get
            {
                return @"Software\BradaVex\TalreLia";
            }
        }

        protected string PipeNameBase
        {
            get
            {
                string sPipeName = null;
                
                // Reads the shared pipe name from HKCU. On first use a GUID-based name is
                // generated and stored, so a later process computes the same name and can connect
                // to this one.
                sPipeName = Helpers.RegistryHelper.GetString(RegistryHelper.CurrentUser, RegistryAppPath, "PipeName", null);
                if (sPipeName == null)
                {
                    sPipeName = "TalreLia_" + Guid.NewGuid().ToString();
                    Helpers.RegistryHelper.SetString(RegistryHelper.CurrentUser, RegistryAppPath, "PipeName", sPipeName);
                }
                return sPipeName;
            }
        }

        protected string PipeNameApp
        {
            get
            {
                // The listener and SendMessageToMainInstance both use this name, which is how a
                // second launch reaches the main instance.
                return PipeNameBase + "_app";
            }
        }

        protected string AppInstanceID
        {
            get
            {
                // An ID from the command line takes priority. A value read from the registry is
                // not stored in _AppInstanceID, so each call reads the registry again.
                if (_AppInstanceID != null)
                {
                    return _AppInstanceID;
                }

                // The ID is also the mutex name in Initialize, so processes that share an ID
                // exclude each other.
                string sAppInstanceID = Helpers.RegistryHelper.GetString(RegistryHelper.CurrentUser, RegistryAppPath, "AppInstanceID", null);
                if (sAppInstanceID == null)
                {
                    sAppInstanceID = Guid.NewGuid().ToString();
                    Helpers.RegistryHelper.SetString(RegistryHelper.CurrentUser, RegistryAppPath, "AppInstanceID", sAppInstanceID);
                }
                return sAppInstanceID;
            }
        }

        string _Language;
        public string Language
        {
            get
            {
                // Once resolved, the language is cached for the rest of the process.
                if(_Language != null)
                {
                    return _Language;
                }

                // An optional Language value in the registry overrides the system culture.
                string sLanguage = Helpers.RegistryHelper.GetString(RegistryHelper.CurrentUser, RegistryAppPath, "Language", null);
                if (sLanguage != null)
                {
                    sLanguage = sLanguage.Trim();

                    // Check for invalid names
                    if (sLanguage.IndexOf("-") > 2)
                    {
                        // Use current culture, ignore reset of string following "-"
                        sLanguage = null;
                    }

                    // Values of length 2 to 5 are kept, such as "en" or "en-US". For example
                    // "english" (7 characters) or "eng-GB" (dash at index 3) is dropped and the
                    // current culture is used instead.
                    int iLength = sLanguage != null ? sLanguage.Length : 0;
                    if (iLength < 2 || iLength > 5)
                    {
                        // Use current culture
                        sLanguage = null;
                    }

                    if (sLanguage != null)
                    {
                        _Language = sLanguage;
                    }
                }

                // Reached when the registry had no usable value. _Language stays null if the
                // culture gives no two-letter language code.
                if (sLanguage == null || sLanguage.Length == 0)
                {
                    // Use current culture
                    string sCultureCode = null;
                    string sCultureRegionCode = null;
                    try
                    {
                        CultureInfo cultures = CultureInfo.CurrentCulture;
                        // RegionInfo built from a neutral culture's LCID throws. That lands in the
                        // catch below, which sets English, United States.
                        RegionInfo region = new RegionInfo(cultures.LCID);
                        sCultureCode = cultures.TwoLetterISOLanguageName;
                        sCultureRegionCode = region.TwoLetterISORegionName;
                    }
                    catch (Exception ex)
                    {
                        Log.e(TAG, "LoadLanguage()", ex);
                        // Default to English, United States
                        sCultureCode = "en";
                        sCultureRegionCode = "US";
                    }

                    if (!String.IsNullOrWhiteSpace(sCultureCode) && !String.IsNullOrWhiteSpace(sCultureRegionCode))
                    {
                        // For example, the culture en-GB gives "en" and "GB", which are joined as
                        // "en-GB".
                        _Language = sCultureCode + "-" + sCultureRegionCode;
                    }
                    else if (!String.IsNullOrWhiteSpace(sCultureCode))
                    {
                        _Language = sCultureCode;
                    }
                }
                return _Language;
            }
        }

        public string LanguageCode
        {
            get
            {
                // The value is split only when a dash is at index 2. "en-US" gives "en", while
                // "en" or a value with no dash is returned whole.
                int iSeparater = Language.IndexOf("-");
                if (iSeparater == 2)
                {
                    return Language.Substring(0, iSeparater);
                }

                return Language;
            }
        }

        public string LanguageCountry
        {
            get
            {
                // "en-US" gives "US". Null is returned when there is no two-letter prefix followed
                // by a dash.
                int iSeparater = Language.IndexOf("-");
                if (iSeparater == 2)
                {
                    return Language.Substring(iSeparater + 1);
                }

                return null;
            }
        }

        public static string AboutURL
        {
            get { return "https://www.product.example/about/"; }
        }

        public static string GuideURL
        {
            get { return "https://www.product.example/guides/"; }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            string sProcessFile = null;
            bool bQuit = false;
            bool bClose = false;
            bool bPreUninstall = false;
            string sAdminLaunch = null;
            string sLaunchParameters = null;

            // Any argument turns logging on before parsing, so the argument list itself gets
            // logged.
            if (e.Args != null && e.Args.Length > 0)
            {
                Log.Enabled = true;
            }
            Log.d(TAG, "OnStartup()");
            Log.d(TAG, "Args: " + e.Args?.ToString());

            if (e.Args != null && e.Args.Length > 0)
            {
                Log.d(TAG, "Arg values: " + Utility.ArrayToString(e.Args, "\r\n"));

                // Check for command line arguments
                foreach (string sArg in e.Args)
                {
                    // Each switch is accepted bare or with a - or / prefix, except appinstanceid,
                    // which has no / form. quit, close, adminlaunch and launchparameters match by
                    // prefix, so "/closeall" also sets close, while log and preuninstall must
                    // match exactly.
                    if (sArg.Equals("log", StringComparison.InvariantCultureIgnoreCase) ||
                        sArg.Equals("-log", StringComparison.InvariantCultureIgnoreCase) ||
                        sArg.Equals("/log", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Enable logging
                        Log.Enabled = true;
                    }
                    else if (sArg.StartsWith("process=", StringComparison.InvariantCultureIgnoreCase) ||
                             sArg.StartsWith("-process=", StringComparison.InvariantCultureIgnoreCase) ||
                             sArg.StartsWith("/process=", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Get file location of process json file
                        sProcessFile = GetCommandValue(sArg);
                    }
                    else if (sArg.StartsWith("quit", StringComparison.InvariantCultureIgnoreCase) ||
                             sArg.StartsWith("-quit", StringComparison.InvariantCultureIgnoreCase) ||
                             sArg.StartsWith("/quit", StringComparison.InvariantCultureIgnoreCase))
                    {
                        bQuit = true;
                    }
                    else if (sArg.StartsWith("close", StringComparison.InvariantCultureIgnoreCase) ||
                             sArg.StartsWith("-close", StringComparison.InvariantCultureIgnoreCase) ||
                             sArg.StartsWith("/close", StringComparison.InvariantCultureIgnoreCase))
                    {
                        bClose = true;
                    }
                    else if (sArg.StartsWith("appinstanceid=", StringComparison.InvariantCultureIgnoreCase) ||
                             sArg.StartsWith("-appinstanceid=", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // App Instance ID
                        _AppInstanceID = GetCommandValue(sArg);
                    }
                    else if (sArg.Equals("preuninstall", StringComparison.InvariantCultureIgnoreCase) ||
                             sArg.Equals("-preuninstall", StringComparison.InvariantCultureIgnoreCase) ||
                             sArg.Equals("/preuninstall", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Called from installer to pre-uninstall
                        bPreUninstall = true;
                    }
                    else if (sArg.StartsWith("adminlaunch", StringComparison.InvariantCultureIgnoreCase) ||
                             sArg.StartsWith("-adminlaunch", StringComparison.InvariantCultureIgnoreCase) ||
                             sArg.StartsWith("/adminlaunch", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Launch utility as admin
                        sAdminLaunch = GetCommandValue(sArg);
                    }
                    else if (sArg.StartsWith("launchparameters", StringComparison.InvariantCultureIgnoreCase) ||
                             sArg.StartsWith("-launchparameters", StringComparison.InvariantCultureIgnoreCase) ||
                             sArg.StartsWith("/launchparameters", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Launch parameters
                        sLaunchParameters = GetCommandValue(sArg);
                    }
                }
            }

            // Options are applied in this process first. Unless close was also given, this process
            // then asks the running instance to exit and goes on to become the main instance
            // itself.
            if (!String.IsNullOrWhiteSpace(sProcessFile))
            {
                Log.d(TAG, "OnStartup() Process: " + sProcessFile);
                ProcessDebloatOptions(sProcessFile);
                if (!bClose)
                {
                    // Mutex may not close in time
                    SendMessageToMainInstance(AppMessage.Exit);

                    // This lets Initialize ignore a mutex the old instance still holds, and the
                    // one-second pause gives that instance time to shut down.
                    IgnoreMutexFailure = true;
                    Thread.Sleep(1000);
                }
            }

            // The exe name is the text after '='. A bare adminlaunch switch yields null, so
            // nothing is launched. This process only starts the elevated utility and then quits
            // without taking the mutex.
            if (!String.IsNullOrWhiteSpace(sAdminLaunch))
            {
                LaunchAdminUtility(sAdminLaunch, sLaunchParameters);
                bQuit = true;
            }

            if (bPreUninstall)
            {
                // Nothing else to do here
                bQuit = true;
            }

            // Sends Exit to the running instance and quits. Combined with process=, the options
            // are applied first and Exit is sent only once, here.
            if (bClose)
            {
                Log.d(TAG, "OnStartup() Closing app");
                SendMessageToMainInstance(AppMessage.Exit);
                bQuit = true;
            }

            // Initialize app
            if (!bQuit)
            {
                // Initialize returns false, after it has already called Shutdown, when another
                // instance keeps the mutex.
                if (!Initialize())
                {
                    Log.d(TAG, "OnStartup() Initialize() failed, exiting");
                    Shutdown();
                    return;
                }
            }

            // Every quitting path skips Initialize, so AppMutex stays null and OnExit has nothing
            // to release.
            if (bQuit)
            {
                Log.d(TAG, "OnStartup() Quitting");
                Shutdown();
            }
        }

        /// <summary>
        /// Returns everything after the first '=', for example "process=opts=1.json" gives
        /// "opts=1.json". Returns null for a null argument or one without '='.
        /// </summary>
        private static string GetCommandValue(string sArg)
        {
            if (sArg == null || !sArg.Contains("="))
            {
                return null;
            }
            return sArg.Substring(sArg.IndexOf("=") + 1);
        }

        private bool Initialize()
        {
            // Check if instance is already running
            bool bNewInstance = false;
            // With initiallyOwned set to true, the out flag tells whether this call created the
            // mutex. If another process already has it, bNewInstance is false and this thread does
            // not own it.
            Log.d(TAG, "Attempting to create mutex: " + AppInstanceID);
            AppMutex = new Mutex(true, AppInstanceID, out bNewInstance);
            if (!bNewInstance)
            {
                // Up to 10 retries at 100 ms each, about one second in all, so an instance that is
                // just exiting can release the name first.
                for (int i = 0; i < 10; i++)
                {
                    System.Threading.Thread.Sleep(100);

                    // This process's own handle keeps the named mutex alive, so it is closed
                    // before the next try.
                    AppMutex.Dispose();
                    AppMutex = new Mutex(true, AppInstanceID, out bNewInstance);
                    if (bNewInstance)
                    {
                        break;
                    }
                }
                // Recorded so that OnExit calls ReleaseMutex only for a mutex this thread owns.
                AppMutexOwned = bNewInstance;

                if (!bNewInstance)
                {
                    // True only on the process= path, after that process has asked the old
                    // instance to exit.
                    if (IgnoreMutexFailure)
                    {
                        bNewInstance = true;
                        Log.d(TAG, "Failed to acquire mutex, but running anyways");
                    }
                }

                if (!bNewInstance)
                {
                    // Logging is forced on so that the reason for closing is recorded.
                    Log.Enabled = true;
                    Log.d(TAG, "App already running, closing instance");
                    Shutdown();
                    return false;
                }
            }

            // CreateDirectory also makes any missing parent folders.
            if (!Directory.Exists(AppDataPath))
            {
                Directory.CreateDirectory(AppDataPath);
            }

            // Everything below runs only in the instance that holds the mutex (or ignores its
            // failure), so only one process serves the shared pipe name.
            Log.Enabled = true;
            Log.d(TAG, "Initialize()");
            {
                // Create Pipes for receiving messages
                CreatePipeListener();

                LoadLanguage();
            }
            return true;
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            Log.d(TAG, "Application_Exit()");
        }

        #region -- Language --
        public static string GetString(string sResourceID)
        {
            // FindResource searches the app resources, including the merged language dictionaries,
            // and throws when the key is missing.
            return (string)Current.FindResource(sResourceID);
        }

        public static bool HasString(string sResourceID)
        {
            return Current.Resources.Contains(sResourceID);
        }

        /// <summary>
        /// Builds a resource key by dropping whitespace, punctuation and symbols and capitalizing
        /// the first letter after each whitespace run. For example "Restart explorer now!" gives
        /// "RestartExplorerNow", and "don't stop" gives "DontStop". Empty input gives "", and null
        /// input throws.
        /// </summary>
        public static string TextToStringKey(string sText)
        {
            StringBuilder sb = new StringBuilder();
            bool bNewWord = true;
            foreach (char c in sText)
            {
                if (Char.IsWhiteSpace(c))
                {
                    bNewWord = true;
                }
                else if (!Char.IsPunctuation(c) && !Char.IsSymbol(c))
                {
                    if (bNewWord)
                    {
                        sb.Append(Char.ToUpper(c));
                        bNewWord = false;
                    }
                    else
                    {
                        sb.Append(c);
                    }
                }
            }
            return sb.ToString();
        }

        public static string GetString(string sResourceID, string value1, string value2 = null, string value3 = null)
        {
            // The String.Format overload is chosen by how many leading values are non-null. A null
            // value1 returns the raw text unformatted, and a null value2 ignores value3. For
            // example "{0} of {1}" with "2" and "5" gives "2 of 5".
            string sReturn = (string)Current.FindResource(sResourceID);
            if (value1 != null && value2 != null && value3 != null)
            {
                sReturn = String.Format(sReturn, value1, value2, value3);
            }
            else if (value1 != null && value2 != null)
            {
                sReturn = String.Format(sReturn, value1, value2);
            }
            else if (value1 != null)
            {
                sReturn = String.Format(sReturn, value1);
            }
            return sReturn;
        }

        #endregion

        #region -- Debloat --
        /// <summary>
        /// Process debloat options
        /// </summary>
        /// <param name="sFileJSON">Location of file with the debloat options</param>
        private void ProcessDebloatOptions(string sFileJSON)
        {
            // Each early return only logs. OnStartup still goes on to message the running instance
            // afterward.
            if (String.IsNullOrWhiteSpace(sFileJSON))
            {
                Log.e(TAG, "ProcessDebloatOptions() failed, no file");
                return;
            }

            if (!File.Exists(sFileJSON))
            {
                Log.e(TAG, "ProcessDebloatOptions() failed, file does not exist (" + sFileJSON + ")");
                return;
            }

            string sContents = File.ReadAllText(sFileJSON);
            if (String.IsNullOrWhiteSpace(sContents))
            {
                Log.e(TAG, "ProcessDebloatOptions() No data in file (" + sFileJSON + ")");
                return;
            }

            try
            {
                // The root must be an object with an "Items" array. A missing key or a different
                // root throws, and the catch below handles it before any option is applied.
                Log.d(TAG, "ProcessDebloatOptions() START");

                // Parse JSON
                JArray Items = JObject.Parse(sContents)["Items"].ToObject<JArray>();

                // Options from GetAllOptions are matched against the file's entries. Changed ones
                // are collected first and applied only after every item has been read.
                List<DebloatOption> lstOptions = DebloatOption.GetAllOptions();
                List<DebloatOption> lstChangeOptions = new List<DebloatOption>();

                if (Items != null)
                {
                    // Compare all options, looking for changes
                    foreach (JObject Item in Items)
                    {
                        string sRegFile = Item.ContainsKey("RegFile") ? Item["RegFile"].ToObject<string>() : null;
                        string sRegUndoFile = Item.ContainsKey("RegUndoFile") ? Item["RegUndoFile"].ToObject<string>() : null;
                        string sLaunch = Item.ContainsKey("Launch") ? Item["Launch"].ToObject<string>() : null;
                        // Enabled is required. An item without it throws, which ends the whole run
                        // before anything has been applied.
                        bool bEnabled = Item["Enabled"].ToObject<bool>();

                        bool bFoundOption = false;
                        foreach (DebloatOption Option in lstOptions)
                        {
                            // An item that names either reg file must match both file names,
                            // compared case-insensitively without their folders. Otherwise it
                            // matches by the exact Launch string. An item with neither value
                            // matches nothing, and the first matching option ends the search.
                            if (!String.IsNullOrWhiteSpace(sRegFile) || !String.IsNullOrWhiteSpace(sRegUndoFile))
                            {
                                // Compare reg files
                                if (String.Equals(Path.GetFileName(Option.RegFile), sRegFile, StringComparison.InvariantCultureIgnoreCase) &&
                                     String.Equals(Path.GetFileName(Option.RegUndoFile), sRegUndoFile, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    bFoundOption = true;
                                }
                            }
                            else if (!String.IsNullOrWhiteSpace(sLaunch))
                            {
                                if (String.Equals(Option.Launch, sLaunch))
                                {
                                    bFoundOption = true;
                                }
                            }

                            if (bFoundOption)
                            {
                                // Only options whose state differs are queued, so running the same
                                // file again changes nothing.
                                if (Option.Enabled != bEnabled)
                                {
                                    // Change
                                    Log.d(TAG, "ProcessDebloatOptions() Adding option: " + Option + " (Enabled=" + Option.Enabled + ")");
                                    Option.Enabled = bEnabled;
                                    lstChangeOptions.Add(Option);
                                }
                                break;
                            }
                        }

                        if (!bFoundOption)
                        {
                            Log.e(TAG, "ProcessDebloatOptions() Failed to find option for: " + sRegFile + ", " + sLaunch);
                        }
                    }

                    if (lstChangeOptions.Count > 0)
                    {
                        Log.d(TAG, "ProcessDebloatOptions() Changing " + lstChangeOptions.Count + " options");
                        // Change the options
                        bool bExplorerRestart = false;
                        // All queued options are applied before a single RefreshSettings call and
                        // at most one restart prompt.
                        foreach (DebloatOption option in lstChangeOptions)
                        {
                            if (option.RestartExplorer)
                            {
                                bExplorerRestart = true;
                            }
                            option.Apply();
                        }
                        Helpers.User32Helper.RefreshSettings();

                        // See if we need to restart Explorer
                        if (bExplorerRestart)
                        {
                            // The prompt is shown by this startup process, before it messages or
                            // replaces the main instance.
                            if (DialogPrompt.Show(GetString("RestartExplorerPrompt") + "\r\n\r\n" + GetString("DoItNow"), DialogPrompt.PromptType.YesNo) == DialogPrompt.PromptResult.Yes)
                            {
                                // Runs asynchronously, no signal for completion
                                RestartExplorer();
                            }
                        }
                    }
                    else
                    {
                        Log.d(TAG, "ProcessDebloatOptions() No options to change");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "ProcessDebloatOptions()", ex);
            }

            Log.d(TAG, "ProcessDebloatOptions() END");
        }
        #endregion -- Debloat --

        #region -- Pipes --
        /// <summary>
        /// Create a listener for pipe messages
        /// </summary>
        protected void CreatePipeListener()
        {
            // Check if pipe is already connected
            // - This can stay connected if something crashed
            if (PipeListenerApp.IsConnected)
            {
                // Keeps the existing listener when the pipe is already connected.
                return;
            }

            string sPipeName = PipeNameApp;
            // The same name is used for both pipes. SendMessageToMainInstance opens the same pair
            // from the client side.
            if (PipeListenerApp.CreatePipes(sPipeName, sPipeName))
            {
                Log.d(TAG, "CreatePipeListener() created pipes");

                PipeListenerCancel = false;

                //Activate wait tread for -> main listener
                WaitForPipeMessageApp();
            }
            else
            {
                Log.d(TAG, "CreatePipeListener() failed to create pipes");
            }
        }

        private void WaitForPipeMessageApp()
        {
            // Each call runs one blocking receive on a thread-pool task. It connects with a 10000
            // timeout (recreating the pipes once if that fails and the listener is not cancelled),
            // reads one parameter block, and returns its int as an AppMessage, or -1 if nothing
            // was read.
            PipeListenerAppTask = Task.Run(() =>
            {
                // Thread to wait on commands
                SellazaPipeHelper.SellazaPipeParameters sellazaParameters = null;
                int Message = -1;

                try
                {
                    // Connect Pipes if not already connected
                    if (!PipeListenerApp.IsConnected && !PipeListenerApp.ConnectPipes(10000) && !PipeListenerCancel)
                    {
                        // Try again, create new pipe
                        PipeListenerApp.RecreatePipes();
                        PipeListenerApp.ConnectPipes(10000);
                    }

                    if (!PipeListenerCancel && PipeListenerApp.IsConnected)
                    {
                        //Wait till a message came !!!
                        sellazaParameters = PipeListenerApp.ReadParametersFromPipe();

                        if (sellazaParameters != null)
                        {
                            sellazaParameters.ReadParameterInt(out Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On any error the pipes are closed and created again under the same name so
                    // that the next read can listen. Message stays -1.
                    Log.e(TAG, "WaitForPipeMessageApp()", ex);

                    string sPipeName = PipeNameApp;
                    PipeListenerApp.ClosePipes();
                    PipeListenerApp.CreatePipes(sPipeName, sPipeName);
                }
                return (AppMessage)Message;
            });

            // The continuation runs on the synchronization context captured here, so OnAppMessage
            // and Shutdown run on the UI thread. FromCurrentSynchronizationContext throws on a
            // thread that has no context, so the first call must come from the UI thread.
            PipeListenerAppTask.ContinueWith((message) =>
            {
                // Do another listen
                if (!PipeListenerCancel)
                {
                    // Loop it, we want to receive all the time
                    WaitForPipeMessageApp();
                }

                // A new read is started before this one is handled, so a read is already waiting
                // even while Exit is being processed. -1 means there is nothing to dispatch.
                if ((int)message.Result != -1)
                {
                    OnAppMessage(message.Result);
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Sets the cancel flag, cancels the waiting read, then blocks until the latest listener
        /// task has ended and clears it. The continuation checks the flag and does not start
        /// another read.
        /// </summary>
        public void StopPipeListener()
        {
            Log.d(TAG, "StopPipeListener()");

            if (PipeListenerApp != null)
            {
                //Cancel the listener
                PipeListenerCancel = true;

                // cancel last read:
                if (PipeListenerApp != null)
                {
                    PipeListenerApp.Cancel();
                }

                // wait to complete:
                if (PipeListenerAppTask != null)
                {
                    PipeListenerAppTask.Wait();
                    PipeListenerAppTask.Dispose();
                    PipeListenerAppTask = null;
                }
            }
        }

        /// <summary>
        /// Connect to main instance and send a command
        /// </summary>
        /// <param name="message">Message to send</param>
        private void SendMessageToMainInstance(AppMessage message)
        {
            // Open a connection to the pipe server
            SellazaPipeHelper pipe = new SellazaPipeHelper();
            string sBaseName = PipeNameApp;
            int iConnectTimeout = 10000;

            // Exit uses a 1000 timeout instead of 10000, so a close or process= run does not wait
            // long when no main instance is listening.
            if (message == AppMessage.Exit)
            {
                // Hopefully this is just restarting
                iConnectTimeout = 1000;
            }

            // OpenPipes attaches as a client to the pipes the main instance created. A failure
            // here means no instance is listening, which is logged and otherwise ignored.
            if (pipe.OpenPipes(sBaseName, sBaseName))
            {
                if (pipe.ConnectPipes(iConnectTimeout))
                {
                    // Send Command
                    SellazaPipeHelper.SellazaPipeParameters daten = new SellazaPipeHelper.SellazaPipeParameters();
                    // The message is sent as a single int, matching ReadParameterInt in
                    // WaitForPipeMessageApp.
                    daten.WriteParameterInt((int)message);
                    pipe.WriteToPipe(daten);

                    pipe.ClosePipes();
                    Log.d(TAG, "SendMessageToMainInstance(" + message.ToString() + ") message sent");
                }
                else
                {
                    Log.d(TAG, "SendMessageToMainInstance() failed, unable to connect to pipes");
                }
            }
            else
            {
                Log.d(TAG, "SendMessageToMainInstance() failed, unable to open pipes");
            }
        }

        /// <summary>
        /// Only Exit has an effect. Any other value is just logged.
        /// </summary>
        private void OnAppMessage(AppMessage message, List<object> listMessage = null)
        {
            Log.d(TAG, "OnAppMessage() " + message.ToString());

            if (message == AppMessage.Exit)
            {
                OnExit();
            }
        }
        #endregion

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            // Runs on every shutdown path, including those that skipped Initialize. In that case
            // StopPipeListener only sets flags, because no task was started.
            Log.d(TAG, "OnExit()");

            // Stop listening for new messages
            StopPipeListener();

            // Release mutex
            if (AppMutex != null)
            {
                // The listener is stopped before the mutex is released, because the next instance
                // creates its own listener on the same pipe name once it owns the mutex.
                // ReleaseMutex has to run on the thread that acquired the mutex, and only an owned
                // mutex is released. AppMutex is null when startup quit before Initialize.
                if (AppMutexOwned)
                {
                    AppMutex.ReleaseMutex();
                }
                AppMutex.Dispose();
                AppMutex = null;
                Log.d(TAG, "Released mutex (" + AppInstanceID + ")");
            }
        }

        /// <summary>
        /// Called from the pipe continuation on the UI thread. Shutdown then leads to the OnExit
        /// override above.
        /// </summary>
        private void OnExit()
        {
            Shutdown();
        }

        public void LoadLanguage()
        {
            LoadLanguage(LanguageCode, LanguageCountry);
        }

        public void LoadLanguage(string sLanguageCode, string sLanguageCountry)
        {
            Log.d(TAG, "LoadLanguage(" + sLanguageCode + ", " + sLanguageCountry + ")");
            string sLocaleName = null;

            ResourceDictionary uriResource = new ResourceDictionary();

            // Try full locale
            if (String.IsNullOrEmpty(sLocaleName))
            {
                try
                {
                    // Setting Source loads the file at once and throws when the resource is
                    // missing, which moves on to the next candidate. For example "fr" and "CA" try
                    // Strings.fr-CA.xaml, then Strings.fr.xaml, then fall back to en-US.
                    // uriResource is only a probe, because LoadLanguage(string) loads the chosen
                    // file again.
                    uriResource.Source = new Uri("/Strings/Strings." + sLanguageCode + "-" + sLanguageCountry + ".xaml", UriKind.Relative);
                    sLocaleName = sLanguageCode + "-" + sLanguageCountry;
                }
                catch
                {
                    // No match
                }
            }

            // Try two letter language code (ex. "en")
            if (String.IsNullOrEmpty(sLocaleName))
            {
                try
                {
                    uriResource.Source = new Uri("/Strings/Strings." + sLanguageCode + ".xaml", UriKind.Relative);
                    sLocaleName = sLanguageCode;
                }
                catch
                {
                    // No match
                }
            }

            // Default to English
            if (String.IsNullOrEmpty(sLocaleName))
            {
                // en-US is picked without probing.
                sLocaleName = "en-US";
            }

            // Load Language
            if (!String.IsNullOrEmpty(sLocaleName))
            {
                LoadLanguage(sLocaleName);
            }
        }

        public void LoadLanguage(string sLocaleName)
        {
            string sLanguageResource = "/Strings/Strings." + sLocaleName + ".xaml";

            // This is the base language
            if (DictionaryBaseLanguage == null)
            {
                // Find the setting in our resources
                foreach (ResourceDictionary rdTemp in Resources.MergedDictionaries)
                {
                    // The first merged dictionary whose source contains /Strings/Strings. is taken
                    // as the base, and the field keeps it for later calls.
                    if (rdTemp.Source.OriginalString.IndexOf("/Strings/Strings.", StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        DictionaryBaseLanguage = rdTemp;
                        break;
                    }
                }
            }

            // Check if requested language is already loaded
            if (DictionaryBaseLanguage.Source.OriginalString.IndexOf(sLanguageResource) >= 0)
            {
                // Requested language resource is already loaded as the base resource, remove any override resources
                if (DictionaryLanguage != null && Resources.MergedDictionaries.Contains(DictionaryLanguage))
                {
                    Resources.MergedDictionaries.Remove(DictionaryLanguage);
                }
            }
            else
            {
                // Create Dictionary if it does not exist
                if (DictionaryLanguage == null)
                {
                    // A single override dictionary is created and merged after the base.
                    // Dictionaries merged later win lookups, so its strings replace the base ones,
                    // and later calls only change its Source.
                    DictionaryLanguage = new ResourceDictionary();
                    Resources.MergedDictionaries.Add(DictionaryLanguage);
                }

                // Load resource
                DictionaryLanguage.Source = new Uri(sLanguageResource, UriKind.Relative);
            }
        }

        public static void RestartExplorer()
        {
            Log.d(TAG, "RestartExplorer()");

            try
            {
                // Kills each explorer process it finds, then starts a new one. An exception from
                // any Kill or from Start is logged and ends the method.
                Process[] ProcessNames = Process.GetProcessesByName("explorer");
                if (ProcessNames != null && ProcessNames.Length > 0)
                {
                    foreach (Process process in ProcessNames)
                    {
                        process.Kill();
                    }
                }

                Process.Start("explorer.exe");
            }
            catch (Exception ex)
            {
                Log.e(TAG, "RestartExplorer()", ex);
            }
        }

        protected void LaunchAdminUtility(string sExe, string sParameters)
        {
            if (String.IsNullOrWhiteSpace(sExe))
            {
                Log.e(TAG, "LaunchAdminUtility() Invalid exe parameter");
                return;
            }

            try
            {
                Log.d(TAG, "LaunchAdminUtility(" + sExe + ", " + sParameters + ")");

                Process proc = new Process();
                // Path.Combine puts the name under the Utilities folder, but a rooted sExe
                // replaces that folder. The "runas" verb asks Windows to start the file elevated,
                // and a declined UAC prompt throws, which is logged below.
                proc.StartInfo = new ProcessStartInfo(Path.Combine(UtilitiesPath, sExe), sParameters);
                proc.StartInfo.Verb = "runas";
                proc.Start();
            }
            catch (Exception ex)
            {
                Log.e(TAG, "LaunchAdminUtility()", ex);
            }
        }
    }
}
