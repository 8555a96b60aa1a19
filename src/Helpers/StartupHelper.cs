/*
 * Collects programs set to start with Windows and lets each one be switched on or off through its
 * StartupApproved registry value. The StartupItems getter builds a fresh list in four phases.
 * First it reads value names under the Run and RunOnce keys of both hives, in the 32-bit and
 * 64-bit views. Next it reads .lnk files in the current-user and all-users startup folders. It
 * then matches binary values under the StartupApproved keys to those items by name, and finally
 * takes display details from each command's executable. A StartupItem holds where its entry and
 * its approval value live, and setting Enabled writes the changed value back through
 * RegistryHelper.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.Win32;

namespace WinDebloat.Helpers
{
    public static class StartupHelper
    {
        /// <summary>
        /// One startup entry plus the location and raw bytes of its approval value; Name is a
        /// registry value name for Run entries and a bare .lnk file name for folder entries.
        /// </summary>
        public class StartupItem
        {
            /// <summary>
            /// Hive is where the Run entry was found, while HiveStartupApprove is where the
            /// approval value lives or will be written; both start as CurrentUser.
            /// </summary>
            public RegistryHive Hive = RegistryHive.CurrentUser;
            public RegistryHive HiveStartupApprove = RegistryHive.CurrentUser;

            public string FriendlyName;
            public string Name;
            public string Publisher;

            public string RegistryKey;
            public string Command;
            /// <summary>
            /// These record which registry view the Run entry was seen in, and a name found in both
            /// views sets both flags on one item.
            /// </summary>
            public bool Is32Bit;
            public bool Is64Bit;

            /// <summary>
            /// Raw approval bytes filled in by StartupItems; the field stays null when no matching
            /// approval value was found, and Enabled reads and rewrites this array.
            /// </summary>
            public byte[] RegistryValue;

            public string RegistryKeyStartupApprove;
            public bool IsStartupApprove32Bit;
            public bool IsStartupApprove64Bit;

            public bool IsStartupFolderAllUsers;
            public bool IsStartupFolderCurrentUser;
            /// <summary>
            /// Equals and the approval matching in StartupItems use this flag to keep folder
            /// entries and registry entries apart.
            /// </summary>
            public bool IsStartupFolder
            {
                get
                {
                    return IsStartupFolderCurrentUser || IsStartupFolderAllUsers;
                }
            }
            public bool Enabled
            {
                get
                {
                    // A missing value, or one that is not exactly 12 bytes long, counts as
                    // enabled, and so does a first byte of 0x02; any other first byte in a 12-byte
                    // value means disabled.
                    if ((RegistryValue == null) || (RegistryValue.Length != 12))
                    {
                        return true;
                    }

                    if (RegistryValue[0] == 0x02)
                    {
                        return true;
                    }

                    return false;
                }

                // Setting Enabled changes the bytes and, when an approval location is known,
                // writes them straight to the registry, so the setter does more than update this
                // object.
                set
                {
                    // Nothing is changed or written when the requested state already holds.
                    if (value != Enabled)
                    {
                        // A missing or short value is replaced by twelve zero bytes before the
                        // first byte is set.
                        if ((RegistryValue == null) || (RegistryValue.Length < 12))
                        {
                            RegistryValue = new byte[12];
                        }

                        if (value)
                        {
                            RegistryValue[0] = 0x02;
                        }
                        else
                        {
                            RegistryValue[0] = 0x03;
                        }

                        //If item is disabled, but date is not set, set a fixed date
                        if ((!value) && (RegistryValue[4] == 0x00) && (RegistryValue[5] == 0x00) && (RegistryValue[6] == 0x00) && (RegistryValue[7] == 0x00) && (RegistryValue[8] == 0x00) && (RegistryValue[9] == 0x00) && (RegistryValue[10] == 0x00) && (RegistryValue[11] == 0x00))
                        {
                            RegistryValue[4] = 0xb9;
                            RegistryValue[5] = 0xc8;
                            RegistryValue[6] = 0xae;
                            RegistryValue[7] = 0xd4;
                            RegistryValue[8] = 0x49;
                            RegistryValue[9] = 0xaa;
                            RegistryValue[10] = 0xdb;
                            RegistryValue[11] = 0x01;

                        } else if (value)
                        {
                            // Enabling sets bytes 4 to 11 back to zero, so a later disable finds
                            // them empty and writes the fixed bytes again.
                            RegistryValue[4] = 0x00;
                            RegistryValue[5] = 0x00;
                            RegistryValue[6] = 0x00;
                            RegistryValue[7] = 0x00;
                            RegistryValue[8] = 0x00;
                            RegistryValue[9] = 0x00;
                            RegistryValue[10] = 0x00;
                            RegistryValue[11] = 0x00;
                        }

                        // The write happens only when an approval key is set. The 32-bit view wins
                        // when both flags are set, and with neither flag the new bytes stay in
                        // memory only. StartupItems gives every item a key and at least one view
                        // flag.
                        if (!string.IsNullOrWhiteSpace(RegistryKeyStartupApprove))
                        {
                            if (IsStartupApprove32Bit)
                            {
                                RegistryHelper.SetBinary32(HiveStartupApprove, RegistryKeyStartupApprove, Name, RegistryValue);
                            } else if (IsStartupApprove64Bit)
                            {
                                RegistryHelper.SetBinary64(HiveStartupApprove, RegistryKeyStartupApprove, Name, RegistryValue);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Builds a log line such as Name [command] [CurrentUser 64-bit] [Enabled]. Hive and
            /// bitness are shown only for registry entries, and an entry seen in both views prints
            /// as 32-bit.
            /// </summary>
            public override string ToString()
            {
                StringBuilder oBuilder = new StringBuilder();

                if (Name != null)
                {
                    oBuilder.Append(Name + " ");
                }

                if (Command != null)
                {
                    oBuilder.Append("[" + Command + "]");
                }

                if (!IsStartupFolder)
                {
                    oBuilder.Append(" [");
                    oBuilder.Append(Hive);

                    if (Is32Bit)
                    {
                        oBuilder.Append(" 32-bit");
                    } else
                    {
                        oBuilder.Append(" 64-bit");
                    }

                    oBuilder.Append("]");
                }

                if (Enabled)
                {
                    oBuilder.Append(" [Enabled]");
                }
                else
                {
                    oBuilder.Append(" [Disabled]");
                }

                if (IsStartupFolder)
                {
                    oBuilder.Append(" [StartupFolder]");
                }

                return oBuilder.ToString();
            }

            /// <summary>
            /// Two items match when both are folder entries or both are registry entries, and Name,
            /// RegistryKey and Command are all equal. Hive and bitness are not compared, and
            /// StartupItems relies on this through IndexOf to merge one entry seen in both registry
            /// views.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (!(obj is StartupItem))
                {
                    return false;
                }

                StartupItem o = obj as StartupItem;
                if (o.IsStartupFolder != IsStartupFolder)
                {
                    return false;
                }

                if (string.Equals(o.Name, Name) && string.Equals(o.RegistryKey, RegistryKey) && string.Equals(o.Command, Command))
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Sums the hashes of the three strings that Equals compares, so equal items hash
            /// alike; a null string adds nothing.
            /// </summary>
            public override int GetHashCode()
            {
                int iHashCode = 0;

                if (Name != null)
                {
                    iHashCode += Name.GetHashCode();
                }

                if (RegistryKey != null)
                {
                    iHashCode += RegistryKey.GetHashCode();
                }

                if (Command != null)
                {
                    iHashCode += Command.GetHashCode();
                }

                return iHashCode;
            }
        }

        private const string TAG = "StartupHelper";

        /// <summary>
        /// Each read rebuilds the list from the registry and the file system, so items from an
        /// earlier read are separate objects.
        /// </summary>
        public static List<StartupItem> StartupItems
        {
            get
            {
                List<StartupItem> oStartupList = new List<StartupItem>();
                List<string> oNames = null;

                string sKeyName = null;
                RegistryHive eRegistryHive = RegistryHive.CurrentUser;
                bool b64Bit = false;

                // Eight passes: even indexes read the 32-bit view and odd ones the 64-bit view,
                // covering CurrentUser and then LocalMachine under Run, and then the same under
                // RunOnce.
                for (int iIndex = 0; iIndex < 8; iIndex++)
                {
                    if (iIndex == 0)
                    {
                        sKeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
                        eRegistryHive = RegistryHive.CurrentUser;

                        oNames = RegistryHelper.GetValueNames32(eRegistryHive, sKeyName);

                        b64Bit = false;
                    }
                    else if (iIndex == 1)
                    {
                        sKeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
                        eRegistryHive = RegistryHive.CurrentUser;

                        oNames = RegistryHelper.GetValueNames64(eRegistryHive, sKeyName);

                        b64Bit = true;
                    }
                    else if (iIndex == 2)
                    {
                        sKeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
                        eRegistryHive = RegistryHive.LocalMachine;

                        oNames = RegistryHelper.GetValueNames32(eRegistryHive, sKeyName);

                        b64Bit = false;
                    }
                    else if (iIndex == 3)
                    {
                        sKeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
                        eRegistryHive = RegistryHive.LocalMachine;

                        oNames = RegistryHelper.GetValueNames64(eRegistryHive, sKeyName);

                        b64Bit = true;
                    }
                    else if (iIndex == 4)
                    {
                        sKeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";
                        eRegistryHive = RegistryHive.CurrentUser;

                        oNames = RegistryHelper.GetValueNames32(eRegistryHive, sKeyName);

                        b64Bit = false;
                    }
                    else if (iIndex == 5)
                    {
                        sKeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";
                        eRegistryHive = RegistryHive.CurrentUser;

                        oNames = RegistryHelper.GetValueNames64(eRegistryHive, sKeyName);

                        b64Bit = true;
                    }
                    else if (iIndex == 6)
                    {
                        sKeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";
                        eRegistryHive = RegistryHive.LocalMachine;

                        oNames = RegistryHelper.GetValueNames32(eRegistryHive, sKeyName);

                        b64Bit = false;
                    }
                    else if (iIndex == 7)
                    {
                        sKeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";
                        eRegistryHive = RegistryHive.LocalMachine;

                        oNames = RegistryHelper.GetValueNames64(eRegistryHive, sKeyName);

                        b64Bit = true;
                    }

                    if (oNames != null)
                    {
                        foreach (string sName in oNames)
                        {
                            StartupItem oStartup = new StartupItem();

                            oStartup.Name = sName;
                            oStartup.RegistryKey = sKeyName;
                            oStartup.Hive = eRegistryHive;
                            oStartup.Command = RegistryHelper.GetString(eRegistryHive, sKeyName, sName);

                            // IndexOf uses StartupItem.Equals, so an entry already found in the
                            // other view only gains that view's flag instead of becoming a second
                            // item. For example, an HKCU Run value X with the same command in both
                            // views ends up as one item with Is32Bit and Is64Bit both set.
                            int iIndexOf = oStartupList.IndexOf(oStartup);
                            if (iIndexOf >= 0)
                            {
                                if (b64Bit)
                                {
                                    oStartupList[iIndexOf].Is64Bit = true;
                                }
                                else
                                {
                                    oStartupList[iIndexOf].Is32Bit = true;
                                }

                            }
                            else
                            {
                                if (b64Bit)
                                {
                                    oStartup.Is64Bit = true;
                                }
                                else
                                {
                                    oStartup.Is32Bit = true;
                                }

                                oStartupList.Add(oStartup);
                            }
                        }
                    }
                }

                // Second phase: only .lnk files in the current user's startup folder and then the
                // all-users one become items. Other files are ignored, and these items skip the
                // duplicate check used for registry entries.
                for (int iIndex = 0; iIndex < 2; iIndex++)
                {
                    string sPath = null;

                    if (iIndex == 0)
                    {
                        //Current User
                        sPath = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
                    }
                    else
                    {
                        //All Users
                        sPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup);
                    }

                    // A startup folder that is missing, or whose path is empty, is skipped.
                    string[] oFiles = Directory.Exists(sPath) ? Directory.GetFiles(sPath) : null;

                    if (oFiles != null && oFiles.Length > 0)
                    {
                        foreach (string sFile in oFiles)
                        {
                            if ((sFile != null) && sFile.EndsWith(".lnk", StringComparison.InvariantCultureIgnoreCase))
                            {
                                StartupItem oStartup = new StartupItem();

                                oStartup.Name = sFile;

                                if (iIndex == 0)
                                {
                                    oStartup.IsStartupFolderCurrentUser = true;
                                }
                                else
                                {
                                    oStartup.IsStartupFolderAllUsers = true;
                                }

                                if (sFile.EndsWith(".lnk", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // GetExeFromLnk returns null when the shortcut cannot be
                                    // resolved or is not a link, and the .lnk path then serves as
                                    // the command.
                                    oStartup.Command = GetExeFromLnk(sFile);

                                    if (oStartup.Command == null)
                                    {
                                        oStartup.Command = sFile;
                                    }

                                    // Name becomes the bare file name, which is what the
                                    // StartupFolder approval value names are compared with in the
                                    // next phase.
                                    oStartup.Name = Path.GetFileName(sFile);
                                }

                                oStartupList.Add(oStartup);
                            }
                        }
                    }

                }

                // Third phase: six approval keys, Run and Run32 in each hive and then
                // StartupFolder in each hive. bStartupFolder makes Run and Run32 values attach
                // only to registry items, and StartupFolder values only to folder items.
                for (int iIndex = 0; iIndex < 6; iIndex++)
                {
                    bool bStartupFolder = false;

                    if (iIndex == 0)
                    {
                        sKeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run";
                        eRegistryHive = RegistryHive.CurrentUser;
                    }
                    else if (iIndex == 1)
                    {
                        sKeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run32";
                        eRegistryHive = RegistryHive.CurrentUser;
                    }
                    else if (iIndex == 2)
                    {
                        sKeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run";
                        eRegistryHive = RegistryHive.LocalMachine;
                    }
                    else if (iIndex == 3)
                    {
                        sKeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run32";
                        eRegistryHive = RegistryHive.LocalMachine;
                    } else if (iIndex == 4)
                    {
                        sKeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\StartupFolder";
                        eRegistryHive = RegistryHive.CurrentUser;

                        bStartupFolder = true;
                    }
                    else if (iIndex == 5)
                    {
                        sKeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\StartupFolder";
                        eRegistryHive = RegistryHive.LocalMachine;

                        bStartupFolder = true;
                    }

                    // Each approval key is read in the 32-bit view first and then in the 64-bit
                    // view.
                    for (int iIndex2 = 0; iIndex2 < 2; iIndex2++)
                    {
                        if (iIndex2 == 0)
                        {
                            oNames = RegistryHelper.GetValueNames32(eRegistryHive, sKeyName);
                        }
                        else
                        {
                            oNames = RegistryHelper.GetValueNames64(eRegistryHive, sKeyName);
                        }

                        if (oNames != null)
                        {
                            foreach (string sName in oNames)
                            {
                                foreach (StartupItem oStartup in oStartupList)
                                {
                                    // Matching uses the exact, case-sensitive name only, whatever
                                    // hive the item came from. When a name appears under several
                                    // approval keys or in both views, the bytes, hive and key come
                                    // from the last match, while both bitness flags can end up
                                    // set.
                                    if ((oStartup.IsStartupFolder == bStartupFolder) && (oStartup.Name.Equals(sName)))
                                    {
                                        oStartup.RegistryValue = RegistryHelper.GetBinary(eRegistryHive, sKeyName, sName);
                                        oStartup.HiveStartupApprove = eRegistryHive;
                                        oStartup.RegistryKeyStartupApprove = sKeyName;

                                        if (iIndex2 == 0)
                                        {
                                            oStartup.IsStartupApprove32Bit = true;
                                        }
                                        else
                                        {
                                            oStartup.IsStartupApprove64Bit = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Fourth phase: fill in display details from the executable named in each command,
                // and give items that have no approval value a default place to write one.
                foreach (StartupItem oStartup in oStartupList)
                {
                    Log.d(TAG, "Startup Item: " + oStartup);

                    // Each helper below returns its input, or null, for null or blank text, and
                    // FriendlyName then falls back to Command.
                    string sExeName = GetExeFromCommand(oStartup.Command);
                    oStartup.FriendlyName = GetFriendlyNameFromExe(sExeName);
                    oStartup.Publisher = GetPublisherFromExe(sExeName);

                    if (string.IsNullOrWhiteSpace(oStartup.FriendlyName))
                    {
                        oStartup.FriendlyName = oStartup.Command;
                    }

                    // Items with no approval value found default to the CurrentUser Run or
                    // StartupFolder approval key, even when the entry itself came from
                    // LocalMachine.
                    if (oStartup.RegistryKeyStartupApprove == null)
                    {
                        if (oStartup.IsStartupFolder)
                        {
                            oStartup.RegistryKeyStartupApprove = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\StartupFolder";
                            oStartup.HiveStartupApprove = RegistryHive.CurrentUser;
                        }
                        else
                        {
                            oStartup.RegistryKeyStartupApprove = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run";
                            oStartup.HiveStartupApprove = RegistryHive.CurrentUser;
                        }
                        // The Enabled setter writes only through a view flag.
                        oStartup.IsStartupApprove64Bit = true;
                    }
                }

                return oStartupList;
            }
        }

        /// <summary>
        /// Takes the text between the first pair of quotes (or after an unclosed one), or everything
        /// up to and including the first ".exe"; otherwise the whole command. For "C:\A\b.exe" /min
        /// it returns C:\A\b.exe.
        /// </summary>
        private static string GetExeFromCommand(string sCommand)
        {
            // Null or blank input is returned unchanged.
            if (string.IsNullOrWhiteSpace(sCommand))
            {
                return sCommand;
            }

            string sExeName = null;

            // A quote anywhere in the command takes priority over the .exe search, so run "a b"
            // yields a b.
            int iIndex = sCommand.IndexOf('"');
            if (iIndex >= 0)
            {
                int iIndex2 = sCommand.IndexOf("\"", iIndex + 1);

                // An opening quote with no closing one runs to the end of the command.
                if (iIndex2 < 0)
                {
                    iIndex2 = sCommand.Length;
                }
                sExeName = sCommand.Substring(iIndex + 1, iIndex2 - iIndex - 1);
            }
            else
            {
                // Unquoted, C:\x.exe -a finds .exe at index 4 and keeps the first 8 characters,
                // C:\x.exe. The match ignores case, and a command without .exe is returned whole.
                iIndex = sCommand.IndexOf(".exe", StringComparison.InvariantCultureIgnoreCase);
                if (iIndex >= 0)
                {
                    sExeName = sCommand.Substring(0, iIndex + ".exe".Length);
                } else
                {
                    sExeName = sCommand;
                }
            }

            return sExeName;
        }

        /// <summary>
        /// Tries the FileDescription from the file's version resource, then the name of an existing
        /// file, then the last segment of the path text, and finally cuts off a trailing .exe or
        /// .lnk, so Foo.exe becomes Foo.
        /// </summary>
        private static string GetFriendlyNameFromExe(string sExeName)
        {
            if (string.IsNullOrWhiteSpace(sExeName))
            {
                return sExeName;
            }

            string sFriendlyName = null;

            if (string.IsNullOrWhiteSpace(sFriendlyName))
            {
                try
                {
                    // Only FileNotFoundException is caught here, so any other exception from
                    // reading the version data reaches the StartupItems getter.
                    FileVersionInfo oFileVersionInfo = FileVersionInfo.GetVersionInfo(sExeName);
                    if (oFileVersionInfo != null)
                    {
                        sFriendlyName = oFileVersionInfo.FileDescription;
                    }
                } catch (FileNotFoundException)
                {

                }
            }

            if (string.IsNullOrWhiteSpace(sFriendlyName))
            {
                FileInfo oFileInfo = new FileInfo(sExeName);
                if (oFileInfo.Exists)
                {
                    sFriendlyName = oFileInfo.Name;
                }
            }

            if (string.IsNullOrWhiteSpace(sFriendlyName))
            {
                sFriendlyName = Path.GetFileName(sExeName);
            }

            // The cut is a fixed four characters and applies whichever source the name came from,
            // the description included.
            if (sFriendlyName.EndsWith(".lnk", StringComparison.InvariantCultureIgnoreCase) || sFriendlyName.EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase))
            {
                sFriendlyName = sFriendlyName.Substring(0, sFriendlyName.Length - 4);
            }

            return sFriendlyName;
        }

        /// <summary>
        /// Reads the subject of the certificate the file is signed with and keeps the text after
        /// the first O= (in any case), up to the space before the next key. A missing file, or any
        /// exception such as one from an unsigned file, gives null.
        /// </summary>
        private static String GetPublisherFromExe(string sExeName)
        {
            if (string.IsNullOrWhiteSpace(sExeName))
            {
                return null;
            }

            if (!File.Exists(sExeName))
            {
                return null;
            }

            String sResult = null;

            try
            {
                X509Certificate oCertificate = X509Certificate.CreateFromSignedFile(sExeName);
                if (oCertificate != null)
                {
                    string sCertName = oCertificate.Subject;

                    if (!string.IsNullOrWhiteSpace(sCertName))
                    {
                        // Example: CN=Foo Inc, O=Foo Inc, L=Town, C=US leaves Foo Inc, L=Town,
                        // C=US after the O=.
                        int iIndex = sCertName.IndexOf("o=", StringComparison.InvariantCultureIgnoreCase);
                        if (iIndex >= 0)
                        {
                            sCertName = sCertName.Substring(iIndex + 2);
                        }

                        // In that example the next = is at index 10 (L=). Walking back stops at
                        // the space at index 8, which leaves Foo Inc, and the trailing comma is
                        // dropped below, giving Foo Inc. When no = follows, sResult stays null.
                        iIndex = sCertName.IndexOf("=");
                        if (iIndex > 0)
                        {
                            for (; iIndex >= 0; iIndex--)
                            {
                                if (sCertName[iIndex] == ' ')
                                {
                                    break;
                                }
                            }

                            sCertName = sCertName.Substring(0, iIndex);

                            if (sCertName.EndsWith(","))
                            {
                                sCertName = sCertName.Substring(0, sCertName.Length - 1);
                            }

                            // A quoted organization such as "Foo, Inc." keeps its inner comma and
                            // loses only the surrounding quotes.
                            if (sCertName.StartsWith("\"") && sCertName.EndsWith("\""))
                            {
                                sCertName = sCertName.Substring(1, sCertName.Length - 2);
                            }

                            sResult = sCertName;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return sResult;
        }

        /// <summary>
        /// Resolves a shortcut through a shell COM object cast to Shell32.Shell. It opens the
        /// shortcut's folder, looks the file up by name and returns the link's target path. A
        /// non-link item gives null, and any failure is logged and also gives null.
        /// </summary>
        private static string GetExeFromLnk(string sLnkFile)
        {
            if (string.IsNullOrWhiteSpace(sLnkFile))
            {
                return null;
            }

            string sLnk = null;

            try
            {
                FileInfo oFileInfo = new FileInfo(sLnkFile);

                Type oShellType = Type.GetTypeFromCLSID(new Guid("13709620-C279-11CE-A49E-444553540000"));
                Shell32.Shell shell = (Shell32.Shell)Activator.CreateInstance(oShellType);
                Shell32.FolderItem folderItem = shell.NameSpace(oFileInfo.DirectoryName).Items().Item(oFileInfo.Name);

                if (folderItem.IsLink)
                {
                    Shell32.ShellLinkObject link = (Shell32.ShellLinkObject)folderItem.GetLink;
                    sLnk = link.Path;
                }
            } catch (Exception ex)
            {
                Log.d(TAG, "GetExeFromLnk(" + sLnkFile + ")", ex);
            }

            return sLnk;
        }
    }
}
