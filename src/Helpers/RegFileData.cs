/*
 * Parses the text of a .reg file into entries, one per bracketed key line, each holding typed
 * values, then checks whether the live registry already matches them and writes them where it does
 * not. LoadFile normalises line endings, joins backslash-continued lines and drops the header and
 * blank lines. It then reads key headers and name=value lines, turning hex, dword and quoted forms
 * into .NET values through the private converters at the end. LoadFile gives each RegValue a
 * reference to its RegEntry, so the value can reach the key's hive and path. IsEnabled combines
 * results upward from value to entry to file, and Apply walks down the same layers, choosing the
 * 64-bit or plain helper call from the operating system's bitness.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using WinDebloat.Extensions;

namespace WinDebloat.Helpers
{
    /// <summary>
    /// Class to parse a .reg file.
    /// </summary>
    public class RegFileData
    {
        // Our log tag
        private const string TAG = "RegFileData";

        /// <summary>
        /// A class to hold a registry address.
        /// </summary>
        public class RegEntry
        {
            /// <summary>
            /// Whether the key and its values are already in place
            /// </summary>
            public bool IsEnabled
            {
                // Counts how many values already match the registry and decides by majority. All
                // matching gives true, none matching gives false, and a mix is true unless more
                // than half miss. For example 3 matching and 2 missing gives iCount 5 and a half
                // of 2, and 2 > 2 is false, so the result stays true. With 2 matching and 3
                // missing, 3 > 2 makes it false. Because of integer division, a 1 to 1 split
                // (iCount 2, half 1) also stays true.
                get
                {
                    bool bIsEnabled = true;
                    int iYes = 0;
                    int iNo = 0;
                    int iCount;
                    foreach (var iter in Values)
                    {
                        if (iter.IsEnabled)
                        {
                            iYes++;
                        }
                        else
                        {
                            iNo++;
                        }
                    }
                    iCount = iYes + iNo;
                    if ((iYes > 0) && (iNo == 0))
                    {
                        bIsEnabled = true;
                    }
                    else if ((iYes == 0) && (iNo > 0))
                    {
                        bIsEnabled = false;
                    }
                    else if ((iYes == 0) && (iNo == 0))
                    {
                        // An entry with no values is judged by its key alone: a present key counts
                        // as enabled for a normal entry, and an absent key counts as enabled for a
                        // deletion entry. The helper used follows the operating system's bitness,
                        // as it does in Apply.
                        if (Environment.Is64BitOperatingSystem)
                        {
                            if (!Delete)
                            {
                                bIsEnabled = RegistryHelper.IsKey64(Root, Address);
                            } else
                            {
                                bIsEnabled = !RegistryHelper.IsKey64(Root, Address);
                            }
                        } else
                        {
                            if (!Delete)
                            {
                                bIsEnabled = RegistryHelper.IsKey32(Root, Address);
                            }
                            else
                            {
                                bIsEnabled = !RegistryHelper.IsKey32(Root, Address);
                            }
                        }
                    }
                    else if (iNo > (iCount / 2))
                    {
                        bIsEnabled = false;
                    }
                    return bIsEnabled;
                }
            }

            /// <summary>
            /// The Root
            /// </summary>
            public RegistryHive Root;

            /// <summary>
            /// The Address
            /// </summary>
            public string Address;

            /// <summary>
            /// The Delete
            /// </summary>
            public bool Delete;

            /// <summary>
            /// A list of values.
            /// </summary>
            public List<RegValue> Values = new List<RegValue>();

            /// <summary>
            /// Converts to string.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                // Builds one line for the key, as the hive's enum name, a backslash and the path,
                // then one line per value from RegValue.ToString. For example a current-user key
                // gives "Key: CurrentUser\Software\X".
                StringBuilder sBuilder = new StringBuilder();
                sBuilder.AppendLine("Key: " + Root.ToString() + "\\" + Address);
                foreach (var iter in Values)
                {
                    sBuilder.AppendLine("Value: " + iter.ToString());
                }
                return sBuilder.ToString();
            }

            /// <summary>
            /// Writes the entry in one of three ways. A deletion entry removes the key and ignores
            /// its values. An entry with no values only makes sure the key exists. Otherwise each
            /// value is written only when its own IsEnabled reports that it does not match yet, so
            /// values already in place are not rewritten.
            /// </summary>
            public void Apply()
            {
                // Bitness is read once here and picks between the 64-bit helper calls and the
                // plain ones for every branch below.
                bool bIs64 = Environment.Is64BitOperatingSystem;
                if (Delete)
                {
                    if (bIs64)
                    {
                        RegistryHelper.DeleteKey64(Root, Address);
                    }
                    else
                    {
                        RegistryHelper.DeleteKey(Root, Address);
                    }
                }
                else if (Values.Count == 0)
                {
                    // A key with no values is created empty, in the view that IsEnabled checks.
                    using (RegistryKey baseKey = RegistryKey.OpenBaseKey(Root, bIs64 ? RegistryView.Registry64 : RegistryView.Registry32))
                    {
                        // CreateSubKey opens the key if it exists or creates it. The returned
                        // handle is disposed at once, since only the key's existence matters here,
                        // and the null-conditional call covers a null return.
                        baseKey.CreateSubKey(Address)?.Dispose();
                    }
                }
                else
                {
                    // Each value checks its own state first, so only values that differ, or that
                    // are marked for deletion and still present, get written. A write that throws
                    // is logged inside RegValue.Apply, and the loop goes on to the next value.
                    foreach (var iter in Values)
                    {
                        if (!iter.IsEnabled)
                        {
                            iter.Apply();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Kinds of value that LoadFile recognises, one per prefix it parses: hex: is Binary,
        /// dword: is DWORD, hex(b): is QWORD, hex(7): is MultiString, hex(2): is ExpandableString,
        /// and a quoted value is String. None is the default, left on a value marked for deletion
        /// or on one whose text matches none of these forms.
        /// </summary>
        public enum ValueType
        {
            None,
            String,
            Binary,
            DWORD,
            QWORD,
            MultiString,
            ExpandableString
        }

        /// <summary>
        /// A class to hold a value pair.
        /// </summary>
        public class RegValue
        {
            /// <summary>
            /// The Entry this value belongs to
            /// </summary>
            public RegEntry Entry;

            /// <summary>
            /// The Name
            /// </summary>
            public string Name;

            /// <summary>
            /// The Value
            /// </summary>
            public object Value;

            /// <summary>
            /// The ValueType
            /// </summary>
            public ValueType ValueType;

            /// <summary>
            /// If this value is set to be deleted
            /// </summary>
            public bool Delete;

            /// <summary>
            /// Converts to string
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                // Byte arrays and string lists are summarised by size rather than content, so a
                // four-byte binary value prints as "Flags -> (Binary) <4 bytes>". A deletion value
                // has no Value and prints "<null>" with type None.
                string sValue = null;
                if (Value is byte[]) sValue = "<" + ((byte[])Value).Length.ToString() + " bytes>";
                else if (Value is List<string>) sValue = "<" + ((List<string>)Value).Count.ToString() + " strings>";
                else sValue = Value != null ? Value.ToString() : "<null>";
                return Name + " -> (" + ValueType.ToString() + ") " + sValue;
            }

            /// <summary>
            /// IsEnabled
            /// </summary>
            public bool IsEnabled
            {
                // Reports whether the registry already holds this value as described. For a
                // deletion it is true when the value is absent. Otherwise the value must exist
                // and, depending on ValueType, equal the parsed Value. Existence is checked
                // through IsKeyValue64 on every operating system.
                get
                {
                    bool bIsEnabled = false;
                    if (Delete)
                    {
                        bIsEnabled = !RegistryHelper.IsKeyValue64(Entry.Root, Entry.Address, Name);
                    }
                    else if (!RegistryHelper.IsKeyValue64(Entry.Root, Entry.Address, Name))
                    {
                        bIsEnabled = false;
                    }
                    else
                    {
                        // A type with no case here, such as None, leaves the result false even
                        // when the value exists.
                        switch (ValueType)
                        {
                            case ValueType.String:
                                {
                                    // object.Equals dispatches to string equality, an ordinal,
                                    // case-sensitive match of the stored text against the parsed
                                    // string. With null as the fallback argument, a fallback read
                                    // never equals a parsed string, because LoadFile always stores
                                    // a non-null string for this type.
                                    if (object.Equals(RegistryHelper.GetString(Entry.Root, Entry.Address, Name, null), Value))
                                    {
                                        bIsEnabled = true;
                                    }
                                }
                                break;
                            case ValueType.DWORD:
                                {
                                    // LoadFile boxes a DWORD as uint, so the (uint) unbox matches
                                    // that exact type. An unbox to any other integer type would
                                    // throw InvalidCastException.
                                    if (RegistryHelper.GetUInt32(Entry.Root, Entry.Address, Name, 0) == (uint)Value)
                                    {
                                        bIsEnabled = true;
                                    }
                                }
                                break;
                            case ValueType.QWORD:
                                {
                                    // Same check as the DWORD case, using the ulong that
                                    // RegistryStringValueToUInt64 returns and LoadFile boxes.
                                    if (RegistryHelper.GetUInt64(Entry.Root, Entry.Address, Name, 0) == (ulong)Value)
                                    {
                                        bIsEnabled = true;
                                    }
                                }
                                break;
                            case ValueType.MultiString:
                                {
                                    // Two lists match when both are null or empty, or when they
                                    // have the same count and every pair of strings at the same
                                    // index is ordinally equal. For example ["a","b"] against
                                    // ["a","b"] is true, while ["a"] against ["a",""] fails on
                                    // count and stays false.
                                    List<string> value = RegistryHelper.GetStrings(Entry.Root, Entry.Address, Name);
                                    List<string> our = Value as List<string>;
                                    if ((((value == null) || (value.Count == 0)) && ((our == null) || (our.Count == 0))))
                                    {
                                        bIsEnabled = true;
                                    }
                                    else if ((((value != null) && (our != null))) && (value.Count == our.Count))
                                    {
                                        int iCount = value.Count;
                                        bIsEnabled = true;
                                        for (int i = 0; i < iCount; i++)
                                        {
                                            if (!string.Equals(value[i], our[i]))
                                            {
                                                bIsEnabled = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                                break;
                            case ValueType.Binary:
                                {
                                    // Byte arrays follow the same rule as the multi-string case.
                                    // Both null or empty counts as a match. Otherwise the lengths
                                    // must agree, and bytes are compared in order until the first
                                    // difference.
                                    byte[] our = (byte[])Value;
                                    byte[] value = RegistryHelper.GetBinary(Entry.Root, Entry.Address, Name, null);
                                    if ((((value == null) || (value.Length == 0)) && ((our == null) || (our.Length == 0))))
                                    {
                                        bIsEnabled = true;
                                    }
                                    else if ((((value != null) && (our != null))) && (value.Length == our.Length))
                                    {
                                        int iCount = value.Length;
                                        bIsEnabled = true;
                                        for (int i = 0; i < iCount; i++)
                                        {
                                            if (value[i] != our[i])
                                            {
                                                bIsEnabled = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                                break;
                            case ValueType.ExpandableString:
                                {
                                    // An expandable string is compared as text, against the string
                                    // decoded from its hex(2) bytes, through the same GetString
                                    // read a plain string uses.
                                    if (object.Equals(RegistryHelper.GetString(Entry.Root, Entry.Address, Name, null), Value))
                                    {
                                        bIsEnabled = true;
                                    }
                                }
                                break;
                        }
                    }
                    return bIsEnabled;
                }
            }

            /// <summary>
            /// Apply
            /// </summary>
            public void Apply()
            {
                // Deletes or writes this one value under its entry's hive and path, using the
                // 64-bit helper on a 64-bit operating system. Any exception from the helpers or
                // from the casts below is logged and not passed on to the caller.
                bool bIs64 = Environment.Is64BitOperatingSystem;
                try
                {
                    // Delete?
                    if (Delete)
                    {
                        if (bIs64)
                        {
                            RegistryHelper.DeleteKeyValue64(Entry.Root, Entry.Address, Name);
                        } else
                        {
                            RegistryHelper.DeleteKeyValue(Entry.Root, Entry.Address, Name);
                        }
                    }
                    else
                    {
                        // A type with no case here, such as None on a value that is not a
                        // deletion, writes nothing.
                        switch (ValueType)
                        {
                            case ValueType.String:
                                {
                                    if (bIs64)
                                    {
                                        RegistryHelper.SetString64(Entry.Root, Entry.Address, Name, Value as string);
                                    } else
                                    {
                                        RegistryHelper.SetString(Entry.Root, Entry.Address, Name, Value as string);
                                    }
                                }
                                break;
                            case ValueType.DWORD:
                                {
                                    if (bIs64)
                                    {
                                        // The double cast first unboxes the stored uint, then
                                        // reinterprets its bits as int in the default unchecked
                                        // context. This keeps values above int.MaxValue:
                                        // 0xFFFFFFFF becomes -1 and is stored as the same four
                                        // bytes under RegistryValueKind.DWord.
                                        RegistryHelper.SetValue64(Entry.Root, Entry.Address, Name, (int)(uint)Value, RegistryValueKind.DWord);
                                    } else
                                    {
                                        RegistryHelper.SetValue(Entry.Root, Entry.Address, Name, (int)(uint)Value, RegistryValueKind.DWord);
                                    }
                                }
                                break;
                            case ValueType.QWORD:
                                {
                                    if (bIs64)
                                    {
                                        // The same two-step cast for the 64-bit value, so
                                        // 0xFFFFFFFFFFFFFFFF is passed as -1L and stored under
                                        // RegistryValueKind.QWord.
                                        RegistryHelper.SetValue64(Entry.Root, Entry.Address, Name, (long)(ulong)Value, RegistryValueKind.QWord);
                                    } else
                                    {
                                        RegistryHelper.SetValue(Entry.Root, Entry.Address, Name, (long)(ulong)Value, RegistryValueKind.QWord);
                                    }
                                }
                                break;
                            case ValueType.MultiString:
                                {
                                    if (bIs64)
                                    {
                                        // The list is passed through an as-cast, so a Value of any
                                        // other type arrives at the helper as null.
                                        RegistryHelper.SetStrings64(Entry.Root, Entry.Address, Name, Value as List<string>);
                                    } else
                                    {
                                        RegistryHelper.SetStrings(Entry.Root, Entry.Address, Name, Value as List<string>);
                                    }
                                }
                                break;
                            case ValueType.Binary:
                                {
                                    if (bIs64)
                                    {
                                        RegistryHelper.SetBinary64(Entry.Root, Entry.Address, Name, (byte[])Value);
                                    } else
                                    {
                                        RegistryHelper.SetBinary(Entry.Root, Entry.Address, Name, (byte[])Value);
                                    }
                                }
                                break;
                            case ValueType.ExpandableString:
                                {
                                    if (bIs64)
                                    {
                                        // An expandable string goes through the general setter
                                        // with RegistryValueKind.ExpandString, so it is stored
                                        // with that kind and not as a plain string.
                                        RegistryHelper.SetValue64(Entry.Root, Entry.Address, Name, Value as string, RegistryValueKind.ExpandString);
                                    } else
                                    {
                                        RegistryHelper.SetValue(Entry.Root, Entry.Address, Name, Value as string, RegistryValueKind.ExpandString);
                                    }
                                }
                                break;
                        }
                    }
                } catch (Exception x)
                {
                    Log.e(TAG, "Apply()", x);
                }
            }
        }

        /// <summary>
        /// Resolves a registry hive from string.
        /// </summary>
        /// <param name="sRoot"></param>
        /// <returns></returns>
        public static RegistryHive ToRoot(string sRoot)
        {
            // A blank name, and any name not listed below, gives CurrentUser. The match ignores
            // case but covers only the full HKEY_ names, so a short form such as HKCU also gives
            // CurrentUser.
            if (string.IsNullOrWhiteSpace(sRoot))
            {
                return RegistryHive.CurrentUser;
            }
            if (sRoot.Equals("HKEY_CURRENT_USER", StringComparison.InvariantCultureIgnoreCase))
            {
                return RegistryHive.CurrentUser;
            } else if (sRoot.Equals("HKEY_LOCAL_MACHINE", StringComparison.InvariantCultureIgnoreCase))
            {
                return RegistryHive.LocalMachine;
            }
            else if (sRoot.Equals("HKEY_CLASSES_ROOT", StringComparison.InvariantCultureIgnoreCase))
            {
                return RegistryHive.ClassesRoot;
            }
            else if (sRoot.Equals("HKEY_USERS", StringComparison.InvariantCultureIgnoreCase))
            {
                return RegistryHive.Users;
            }
            else if (sRoot.Equals("HKEY_CURRENT_CONFIG", StringComparison.InvariantCultureIgnoreCase))
            {
                return RegistryHive.CurrentConfig;
            }
            return RegistryHive.CurrentUser;
        }

        /// <summary>
        /// A list of entries.
        /// </summary>
        public List<RegEntry> Entries = new List<RegEntry>();


        /// <summary>
        /// Applies the file.
        /// </summary>
        public void Apply()
        {
            // Entries are applied in file order, so a later entry for the same key acts on
            // whatever an earlier one left. For example a [-key] entry followed by [key] deletes
            // the key and then creates it again.
            if (Entries.Count > 0)
            {
                foreach (var iter in Entries)
                {
                    iter.Apply();
                }
            }
        }

        /// <summary>
        /// IsEnabled
        /// </summary>
        public bool IsEnabled
        {
            // True only when the file has at least one entry and every entry reports enabled. The
            // loop stops at the first entry that does not, and a file with no entries counts as
            // not enabled.
            get
            {
                bool bIsEnabled = false;
                if (Entries.Count > 0)
                {
                    bIsEnabled = true;
                    foreach (var iter in Entries)
                    {
                        if (!iter.IsEnabled)
                        {
                            bIsEnabled = false;
                            break;
                        }
                    }
                }
                return bIsEnabled;
            }
        }

        /// <summary>
        /// Load a file into a data structure.
        /// </summary>
        /// <param name="sFile"></param>
        /// <returns></returns>
        public static RegFileData LoadFile(string sFile)
        {
            // Returns null when the path is blank or missing, when the file holds only whitespace,
            // or when any later step throws. Otherwise it returns the parsed data, which can have
            // zero entries; a file holding only the header and comments is one example.
            if (string.IsNullOrWhiteSpace(sFile))
            {
                Log.e(TAG, "LoadFile() failed, invalid file");
                return null;
            }
            if (!File.Exists(sFile))
            {
                Log.e(TAG, "LoadFile() failed, file does not exist (" + sFile + ")");
                return null;
            }
            RegFileData data = null;
            try
            {
                Log.d(TAG, "LoadFile(" + sFile + ")");
                // ReadAllText detects UTF-16 and UTF-8 from a byte order mark, so files in either
                // encoding are read as plain text.
                string text = File.ReadAllText(sFile);
                if (!string.IsNullOrWhiteSpace(text))
                {
                    data = new RegFileData();

                    // Convert all new-lines to line feed
                    text = text.Replace("\r\n", "\n");
                    // Windows line ends are converted first, so this lone-carriage-return pass
                    // cannot split one line ending into two lines.
                    text = text.Replace("\r", "\n");

                    // Split file into lines
                    List<string> lines = text.ToList("\n");

                    // Resolve all multi-lines
                    int iCount = lines.Count;
                    // A line ending in a backslash is joined with the lines after it that start
                    // with two spaces. The trailing backslash is cut, the next line is trimmed and
                    // appended, and that line is removed, so j steps back to read whatever moved
                    // into its index. The scan stops at the first following line without two
                    // leading spaces. For example "hex:01,02,\" followed by "  03,04" becomes
                    // "hex:01,02,03,04".
                    for (int i = 0; i < iCount; i++)
                    {
                        if (lines[i].EndsWith("\\"))
                        {
                            bool bMulti = true;
                            for (int j = i + 1; j < iCount; j++)
                            {
                                string sNext = lines[j];
                                if (sNext.StartsWith("  "))
                                {
                                    sNext = sNext.Trim();
                                    if (sNext.EndsWith("\\"))
                                    {
                                        bMulti = true;
                                    }
                                    lines[i] = lines[i].Substring(0, lines[i].Length - 1);
                                    lines[i] = lines[i] + sNext;
                                    lines.RemoveAt(j);
                                    // iCount is refreshed after each removal, so both loops stay
                                    // inside the shortened list.
                                    iCount = lines.Count;
                                    j--;
                                }
                                else
                                {
                                    bMulti = false;
                                }
                                if (!bMulti)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // Remove invalid lines
                    for (int i = (lines.Count - 1); i >= 0; i--)
                    {
                        // Walking from the end lets RemoveAt drop a line without shifting the
                        // lines still to be visited. The header line and empty lines are dropped
                        // here. Lines holding only whitespace survive this pass and are skipped by
                        // the Trim check below.
                        string tempLine = lines[i];
                        if (tempLine.StartsWith("Windows Registry Editor", StringComparison.InvariantCultureIgnoreCase))
                        {
                            lines.RemoveAt(i);
                        }
                        if (tempLine.Length == 0)
                        {
                            lines.RemoveAt(i);
                        }
                    }

                    // Interpret all lines
                    RegEntry current = null;
                    // Each trimmed line is a comment, a key header or a value line. Value lines
                    // attach to the most recent header, which current holds.
                    foreach (var line in lines)
                    {
                        string sTemp = line.Trim();
                        if (sTemp.Length != 0)
                        {
                            if (sTemp.StartsWith(";"))
                            {
                                // Comment
                            }
                            else if (sTemp.StartsWith("[") && sTemp.EndsWith("]"))
                            {
                                // A header such as [-HKEY_CURRENT_USER\Software\X] becomes an
                                // entry with Delete set, Root CurrentUser and Address Software\X.
                                // The brackets are cut, a leading minus marks deletion, and the
                                // text before the first backslash is resolved by ToRoot.
                                current = new RegEntry();
                                current.Address = sTemp.Substring(1, sTemp.Length - 2);
                                if (current.Address.StartsWith("-"))
                                {
                                    current.Address = current.Address.Substring(1);
                                    current.Delete = true;
                                }
                                int i = current.Address.IndexOf("\\");
                                // A header with no backslash keeps its whole text as Address, and
                                // Root is not set from it.
                                if (i >= 0)
                                {
                                    string sHive = current.Address.Substring(0, i);
                                    current.Address = current.Address.Substring(i + 1);
                                    current.Root = ToRoot(sHive);
                                }
                                data.Entries.Add(current);
                            }
                            else
                            {
                                // Value pair
                                if (data != null)
                                {
                                    // Only lines that start with a quoted name, or with @= for the
                                    // default value, are read as values. Any other line is logged
                                    // and skipped.
                                    if (sTemp.StartsWith("\"") || sTemp.StartsWith("@="))
                                    {
                                        string sName = null;
                                        string sValue = null;
                                        if (sTemp.StartsWith("@="))
                                        {
                                            // @= names the key's default value, which the registry
                                            // addresses by the empty name.
                                            sName = "";
                                            sValue = sTemp.Substring(2);
                                        }
                                        else
                                        {
                                            // The name ends at the first quote after the opening
                                            // one, and only counts when = follows it directly. For
                                            // example "Name"=dword:00000001 gives the name Name
                                            // and the value text dword:00000001. Without the =,
                                            // sName stays null and the line is logged.
                                            int i = sTemp.IndexOf("\"", 1);
                                            if (i >= 0)
                                            {
                                                if (((i + 1) < sTemp.Length) && (sTemp[i + 1] == '='))
                                                {
                                                    // Escapes are decoded as in a string value.
                                                    sName = Regex.Replace(sTemp.Substring(1, i - 1), @"\\([\\""])", "$1");
                                                    sValue = sTemp.Substring(i + 2);
                                                }
                                            }
                                        }
                                        if (sName != null)
                                        {
                                            RegValue value = new RegValue();
                                            value.Entry = current;
                                            value.Name = sName;
                                            // The value text picks its type by prefix, tested in
                                            // this order. A value of - marks the value for
                                            // deletion and leaves Value null and ValueType None.
                                            // Text that matches none of the forms is still added,
                                            // with ValueType None.
                                            if (sValue.Equals("-"))
                                            {
                                                value.Delete = true;
                                            }
                                            else if (sValue.StartsWith("hex:", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                // hex: holds raw bytes as comma-separated pairs, so
                                                // hex:0a,ff gives the two bytes 10 and 255.
                                                value.Value = RegistryStringValueToBinary(sValue.Substring(4));
                                                value.ValueType = ValueType.Binary;
                                            }
                                            else if (sValue.StartsWith("dword:", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                // dword: holds eight hex digits, so dword:0000000a
                                                // gives 10.
                                                value.Value = RegistryStringValueToUInt32(sValue.Substring(6));
                                                value.ValueType = ValueType.DWORD;
                                            }
                                            else if (sValue.StartsWith("hex(b):", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                // hex(b): holds the QWORD as eight little-endian
                                                // bytes, which RegistryStringValueToUInt64 folds
                                                // into one number.
                                                value.Value = RegistryStringValueToUInt64(sValue.Substring(7));
                                                value.ValueType = ValueType.QWORD;
                                            }
                                            else if (sValue.StartsWith("hex(7):", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                // hex(7): holds the UTF-16 bytes of several strings,
                                                // each ended by a two-byte NUL, with one more NUL
                                                // pair closing the list.
                                                value.Value = RegistryStringValueToStringList(sValue.Substring(7));
                                                value.ValueType = ValueType.MultiString;
                                            }
                                            else if (sValue.StartsWith("hex(2):", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                // hex(2): holds one UTF-16 string with its
                                                // terminating NUL, which is decoded to text.
                                                value.Value = RegistryStringValueToString(sValue.Substring(7));
                                                value.ValueType = ValueType.ExpandableString;
                                            }
                                            else if (sValue.StartsWith("\""))
                                            {
                                                // The first and last characters are removed, and
                                                // the escapes \\ and \" inside the quotes become \
                                                // and ".
                                                value.Value = Regex.Replace(sValue.Substring(1, sValue.Length - 2), @"\\([\\""])", "$1");
                                                value.ValueType = ValueType.String;
                                            }
                                            current.Values.Add(value);
                                        }
                                        else
                                        {
                                            Log.e(TAG, "LoadFile() Invalid registry line: " + sTemp);
                                        }
                                    } 
                                    else
                                    {
                                        Log.e(TAG, "LoadFile() Invalid registry line: " + sTemp);
                                    }
                                }
                            }
                        }
                    }
                } else
                {
                    Log.e(TAG, "LoadFile() failed, file is empty");
                }
            } catch (Exception x)
            {
                // Any exception while parsing discards everything read so far and yields null.
                // Examples are a non-hex byte, or a value line before the first header, where
                // current is still null.
                Log.e(TAG, "LoadFile()", x);
                data = null;
            }

            return data;
        }

        /// <summary>
        /// Turns comma-separated hex items into bytes, one byte per item, so "0a,ff,00" gives { 10,
        /// 255, 0 }. Blank text is logged and gives null.
        /// </summary>
        private static byte[] RegistryStringValueToBinary(string sValue)
        {
            if (string.IsNullOrWhiteSpace(sValue))
            {
                Log.e(TAG, "RegistryStringValueToBinary() Null/blank value");
                return null;
            }
            byte[] result = null;
            // Items are separated by commas, and a single item such as hex:01 gives one byte. Each
            // item is parsed as hex, and a non-hex item throws out to LoadFile.
            List<string> nums = sValue.ToList(",");
            int i = 0;
            result = new byte[nums.Count];
            foreach (var num in nums)
            {
                // Convert.ToByte in base 16 rejects the backslash, so the \00 form is matched
                // first and taken as a zero byte.
                if (num.Equals("\\00"))
                {
                    result[i++] = 0;
                } else {
                    // Base-16 parsing takes one or two hex digits in either case, so 0A and a both
                    // give 10. An item above ff, such as 100, throws OverflowException.
                    result[i++] = Convert.ToByte(num, 16);
                }
            }
            return result;
        }

        /// <summary>
        /// Only three forms are read: exactly eight hex digits parsed in base 16, or the single
        /// characters 0 and 1. Any other form is logged and gives 0. For example 0000001f gives 31,
        /// while 1f is logged and gives 0.
        /// </summary>
        private static uint RegistryStringValueToUInt32(string sValue)
        {
            if (string.IsNullOrWhiteSpace(sValue))
            {
                Log.e(TAG, "RegistryStringValueToUInt32() Null/blank value");
                return 0;
            }
            uint result = 0;
            if (sValue.Length == 8)
            {
                result = Convert.ToUInt32(sValue, 16);
            }
            else if (sValue.Equals("0"))
            {
                result = 0;
            }
            else if (sValue.Equals("1"))
            {
                result = 1;
            } else
            {
                Log.e(TAG, "RegistryStringValueToUInt32() Unexpected value form: " + sValue);
            }
            return result;
        }

        /// <summary>
        /// The bytes are little-endian, so they are folded from the last byte down: each step
        /// shifts the total left by 8 bits and adds the next lower byte. For example
        /// 01,00,00,00,00,00,00,00 gives 1, and 00,01,00,00,00,00,00,00 gives 256. A byte count
        /// other than 8 gives 0.
        /// </summary>
        private static ulong RegistryStringValueToUInt64(string sValue)
        {
            if (string.IsNullOrWhiteSpace(sValue))
            {
                Log.e(TAG, "RegistryStringValueToUInt64() Null/blank value");
                return 0;
            }
            ulong result = 0;
            byte[] values = RegistryStringValueToBinary(sValue);
            if ((values.Length == 8))
            {
                for (int i = (values.Length - 1); i >= 0; i--)
                {
                    result <<= 8;
                    result += values[i];
                }
            }
            return result;
        }

        /// <summary>
        /// Decodes the bytes as UTF-16 little-endian, which Encoding.Unicode is, and drops one
        /// trailing two-byte NUL when present. For example 41,00,42,00,00,00 gives "AB". Blank text
        /// gives null through the binary converter.
        /// </summary>
        private static string RegistryStringValueToString(string sValue)
        {
            string result = null;
            byte[] bytes = RegistryStringValueToBinary(sValue);
            if (bytes != null)
            {
                if (bytes.Length >= 2)
                {
                    if ((bytes[bytes.Length - 1] == 0) && (bytes[bytes.Length - 2] == 0))
                    {
                        result = System.Text.Encoding.Unicode.GetString(bytes, 0, bytes.Length - 2);
                    }
                    else
                    {
                        result = System.Text.Encoding.Unicode.GetString(bytes);
                    }
                }
                else
                {
                    // Arrays shorter than two bytes cannot hold a terminator, so they are decoded
                    // as they are.
                    result = System.Text.Encoding.Unicode.GetString(bytes);
                }
            }
            return result;
        }

        /// <summary>
        /// Splits UTF-16 bytes into strings at each NUL character: a 00,00 pair starting at an even
        /// offset, so the zero high byte of a character such as 41,00 is not taken for one. For
        /// example 41,00,00,00,42,00,00,00,00,00 gives ["A","B"]. The NULs after A and after B each
        /// end a string, the closing NUL ends an empty one, and that empty string is dropped below.
        /// </summary>
        private static List<string> RegistryStringValueToStringList(string sValue)
        {
            List<string> result = new List<string>();
            byte[] bytes = RegistryStringValueToBinary(sValue);
            List<byte> stringBytes = new List<byte>();
            var chNul = (byte)0;
            for (int i = 0, iLen = bytes.Length; i < iLen; i++)
            {
                byte b = bytes[i];
                // At the last byte there is no following byte, so n is taken as 0.
                byte n = (i + 1) < iLen ? bytes[i + 1] : chNul;
                if (((i % 2) == 0) && (b == chNul) && (n == chNul))
                {
                    string sResult = System.Text.Encoding.Unicode.GetString(stringBytes.ToArray());
                    result.Add(sResult);
                    stringBytes.Clear();
                    // The extra step skips the second byte of the NUL pair, which keeps i on even
                    // offsets for the next character.
                    i++;
                }
                else
                {
                    stringBytes.Add(b);
                }
            }
            // Bytes left after the last NUL pair, as in data with no closing terminator, still
            // form a final string.
            if (stringBytes.Count > 0)
            {
                string sResult = System.Text.Encoding.Unicode.GetString(stringBytes.ToArray());
                result.Add(sResult);
                stringBytes.Clear();
            }    
            // Only the one trailing empty string made by the closing NUL pair is removed. An empty
            // string in the middle of the list is kept.
            if ((result.Count > 0) && (result[result.Count - 1].Length == 0))
            {
                result.RemoveAt(result.Count - 1);
            }
            return result;
        }

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Prints a count line and then each entry's block, with an empty line between blocks
            // but none before the first.
            StringBuilder sBuilder = new StringBuilder();
            bool bFirst = true;
            sBuilder.AppendLine("Entries (" + Entries.Count.ToString() + " entries)");
            foreach (var iter in Entries)
            {
                if (bFirst)
                {
                    bFirst = false;
                } else
                {
                    sBuilder.AppendLine("");
                }
                sBuilder.AppendLine(iter.ToString());
            }
            return sBuilder.ToString();
        }
    }
}
