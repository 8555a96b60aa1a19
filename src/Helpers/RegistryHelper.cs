/*
 * Wraps Microsoft.Win32 registry access in static calls that take a hive, a key path and a value
 * name, and open and dispose a base key on every call. Reads go through GetValue, which tries the
 * process's default view, then the 64-bit view, then the 32-bit view, and falls back to the
 * caller's default last; the typed getters then convert the boxed result. Writes open the key
 * writable or create it, and take the value kind from the .NET type unless a kind is given.
 * Deletes, key and value listings and existence checks come in default, 32-bit and 64-bit view
 * variants, and key deletes remove child keys first. Calls share no state apart from the constant
 * log tag.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WinDebloat.Helpers
{
    /// <summary>
    /// Every member is static, so callers use the class without an instance, and each call opens
    /// and releases its own registry handles.
    /// </summary>
    internal class RegistryHelper
    {
        /// <summary>
        /// Source label passed to Log.d and Log.e along with each caught exception.
        /// </summary>
        private const string TAG = "RegistryHelper";

        /// <summary>
        /// Each of these hive properties returns the matching RegistryHive member unchanged, so
        /// callers can name a hive through this class; none of them opens anything.
        /// </summary>
        static public RegistryHive CurrentUser { get { return RegistryHive.CurrentUser; } }

        static public RegistryHive LocalMachine { get { return RegistryHive.LocalMachine; } }

        static public RegistryHive ClassesRoot { get { return RegistryHive.ClassesRoot; } }

        static public RegistryHive Users { get { return RegistryHive.Users; } }

        static public RegistryHive CurrentConfig { get { return RegistryHive.CurrentConfig; } }

        /// <summary>
        /// Reads one value as a boxed object. The default-view read asks for no default, so a
        /// missing key or value yields null, which triggers the 64-bit and then the 32-bit lookups;
        /// oDefault comes back only when all three give null. Example: a 64-bit process reading a
        /// value stored only in the 32-bit view misses in the default and 64-bit views, and
        /// GetValue32 finds it.
        /// </summary>
        private static  object GetValue(RegistryHive hive, string sKeyName, string sValueName, object oDefault = null)
        {
            object value = oDefault;
            // The default view follows the process bitness: a 64-bit process sees the 64-bit view
            // and a 32-bit process the 32-bit view, so one of the two later lookups repeats this
            // one.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            {
                using (RegistryKey subKey = baseKey.OpenSubKey(sKeyName))
                {
                    if (subKey != null)
                    {
                        value = subKey.GetValue(sValueName);
                        subKey.Close();
                        subKey.Dispose();
                    }
                }

                // The explicit views are called with no default so that absence stays null and the
                // chain can continue.
                if (value == null)
                {
                    value = GetValue64(hive, sKeyName, sValueName);
                }
                if (value == null)
                {
                    value = GetValue32(hive, sKeyName, sValueName);
                }
                if (value == null)
                {
                    // Reached when no view holds the value; a caller that passed null gets null.
                    value = oDefault;
                }
            }

            return value;
        }


        /// <summary>
        /// Reads from the 64-bit view explicitly and returns oDefault when the key or the value is
        /// missing. GetValue passes no default, so in that path both cases give null.
        /// </summary>
        private static object GetValue64(RegistryHive hive, string sKeyName, string sValueName, object oDefault = null)
        {
            object value = oDefault;

            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            {
                using (RegistryKey subKey = baseKey.OpenSubKey(sKeyName))
                {
                    if (subKey != null)
                    {
                        // Passing oDefault here makes the API return it when the key exists but
                        // the value does not.
                        value = subKey.GetValue(sValueName, oDefault);
                        subKey.Close();
                        subKey.Dispose();
                    }
                }
                baseKey.Close();
                baseKey.Dispose();
            }

            return value;
        }


        /// <summary>
        /// 32-bit counterpart of GetValue64. Under this view, a 64-bit process sees the
        /// WOW64-redirected branch for keys that are subject to redirection.
        /// </summary>
        private static object GetValue32(RegistryHive hive, string sKeyName, string sValueName, object oDefault = null)
        {
            object value = oDefault;

            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32))
            {
                using (RegistryKey subKey = baseKey.OpenSubKey(sKeyName))
                {
                    if (subKey != null)
                    {
                        value = subKey.GetValue(sValueName, oDefault);
                        subKey.Close();
                        subKey.Dispose();
                    }
                }
                baseKey.Close();
                baseKey.Dispose();
            }

            return value;
        }


        /// <summary>
        /// Writes a value in the default view, opening the key writable or creating it. Boxed int
        /// and long are written as REG_DWORD. Any other type is left to RegistryKey.SetValue, which
        /// infers the kind from the object: string becomes REG_SZ, string[] REG_MULTI_SZ and byte[]
        /// REG_BINARY.
        /// </summary>
        private static  void SetValue(RegistryHive hive, string sKeyName, string sValueName, object oValue)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            {

                // SetValue needs the key opened writable. CreateSubKey also returns a writable key
                // and creates any missing parent keys in the path.
                RegistryKey subKey = baseKey.OpenSubKey(sKeyName, true);
                if (subKey == null)
                {
                    subKey = baseKey.CreateSubKey(sKeyName);
                }

                if (subKey != null)
                {
                    // SetLong goes through the typed overload instead, so values that need 64 bits
                    // can be stored as REG_QWORD.
                    if (oValue is int || oValue is long)
                    {
                        subKey.SetValue(sValueName, oValue, RegistryValueKind.DWord);
                    }
                    else
                    {
                        subKey.SetValue(sValueName, oValue);
                    }
                    subKey.Close();
                    subKey.Dispose();
                }
            }
        }


        /// <summary>
        /// Same as the private SetValue, but in the 32-bit view; SetBinary32 routes through it.
        /// </summary>
        private static void SetValue32(RegistryHive hive, string sKeyName, string sValueName, object oValue)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32))
            {
                RegistryKey subKey = baseKey.OpenSubKey(sKeyName, true);
                if (subKey == null)
                {
                    subKey = baseKey.CreateSubKey(sKeyName, true);
                }

                if (subKey != null)
                {
                    if (oValue is int || oValue is long)
                    {
                        subKey.SetValue(sValueName, oValue, RegistryValueKind.DWord);
                    }
                    else
                    {
                        subKey.SetValue(sValueName, oValue);
                    }
                    subKey.Close();
                    subKey.Dispose();
                }
            }
        }


        /// <summary>
        /// 64-bit view version of the private SetValue, used by SetString64, SetStrings64 and
        /// SetBinary64.
        /// </summary>
        private static void SetValue64(RegistryHive hive, string sKeyName, string sValueName, object oValue)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            {
                RegistryKey subKey = baseKey.OpenSubKey(sKeyName, true);
                if (subKey == null)
                {
                    subKey = baseKey.CreateSubKey(sKeyName, true);
                }

                if (subKey != null)
                {
                    if (oValue is int || oValue is long)
                    {
                        subKey.SetValue(sValueName, oValue, RegistryValueKind.DWord);
                    }
                    else
                    {
                        subKey.SetValue(sValueName, oValue);
                    }
                    subKey.Close();
                    subKey.Dispose();
                }
            }
        }


        /// <summary>
        /// Writes with a kind the caller chooses instead of one inferred from the object. The
        /// registry API converts oValue to that kind and throws when the object does not fit it.
        /// There is no catch here, so such exceptions reach the caller.
        /// </summary>
        public static  void SetValue(RegistryHive hive, string sKeyName, string sValueName, object oValue, RegistryValueKind type)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            {
                RegistryKey subKey = baseKey.OpenSubKey(sKeyName, true);
                if (subKey == null)
                {
                    subKey = baseKey.CreateSubKey(sKeyName);
                }

                if (subKey != null)
                {
                    subKey.SetValue(sValueName, oValue, type);
                    subKey.Close();
                    subKey.Dispose();
                }
            }
        }

        /// <summary>
        /// 32-bit view version of the typed write, with the same open-or-create steps.
        /// </summary>
        public static  void SetValue32(RegistryHive hive, string sKeyName, string sValueName, object oValue, RegistryValueKind type)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32))
            {
                RegistryKey subKey = baseKey.OpenSubKey(sKeyName, true);
                if (subKey == null)
                {
                    subKey = baseKey.CreateSubKey(sKeyName);
                }

                if (subKey != null)
                {
                    subKey.SetValue(sValueName, oValue, type);
                    subKey.Close();
                    subKey.Dispose();
                }
            }
        }

        /// <summary>
        /// 64-bit view version of the typed write, with the same open-or-create steps.
        /// </summary>
        public static  void SetValue64(RegistryHive hive, string sKeyName, string sValueName, object oValue, RegistryValueKind type)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            {
                RegistryKey subKey = baseKey.OpenSubKey(sKeyName, true);
                if (subKey == null)
                {
                    subKey = baseKey.CreateSubKey(sKeyName);
                }

                if (subKey != null)
                {
                    subKey.SetValue(sValueName, oValue, type);
                    subKey.Close();
                    subKey.Dispose();
                }
            }
        }



        /// <summary>
        /// The 'as string' cast returns null rather than throwing when the value has another type,
        /// for example a DWORD. sDefault comes back only when no view holds the value.
        /// </summary>
        static  public  string GetString(RegistryHive hive, string sKeyName, string sValueName, string sDefault = null)
        {
            return GetValue(hive, sKeyName, sValueName, sDefault) as string;
        }

        /// <summary>
        /// Converts whatever GetValue returns to long. DWORD values arrive boxed as int and QWORD
        /// values as long. The default is passed down boxed as long, so a missing value takes the
        /// long branch and returns lDefault. Anything else, such as the string "42", is parsed;
        /// text that does not parse leaves 0, because TryParse writes 0 to its out argument on
        /// failure.
        /// </summary>
        static public  long GetLong(RegistryHive hive, string sKeyName, string sValueName, long lDefault = 0)
        {
            object oValue = GetValue(hive, sKeyName, sValueName, lDefault);
            long lValue = lDefault;

            if (oValue != null)
            {
                if (oValue is uint)
                {
                    lValue = (uint)oValue;
                }
                else if (oValue is ulong)
                {
                    // In an unchecked context, a ulong above long.MaxValue becomes a negative
                    // long.
                    lValue = (long)(ulong)oValue;
                }
                else if (oValue is long)
                {
                    lValue = (long)oValue;
                }
                else if (oValue is int)
                {
                    // A DWORD with the high bit set comes back as a negative int and stays
                    // negative here; 0xFFFFFFFF gives -1.
                    lValue = (int)oValue;
                }
                else
                {
                    long.TryParse(oValue.ToString(), out lValue);
                }
            }

            return lValue;
        }

        /// <summary>
        /// Same conversion as GetLong, narrowed to int. In an unchecked context, casts from long or
        /// ulong keep only the low 32 bits, so a QWORD of 0x100000005 yields 5.
        /// </summary>
        static public  int GetInt(RegistryHive hive, string sKeyName, string sValueName, int iDefault = 0)
        {
            object oValue = GetValue(hive, sKeyName, sValueName, iDefault);
            int iValue = iDefault;

            if (oValue != null)
            {
                if (oValue is uint)
                {
                    iValue = (int)(uint)oValue;
                }
                else if (oValue is ulong)
                {
                    iValue = (int)(ulong)oValue;
                }
                else if (oValue is long)
                {
                    iValue = (int)(long)oValue;
                }
                else if (oValue is int)
                {
                    iValue = (int)oValue;
                }
                else
                {
                    int.TryParse(oValue.ToString(), out iValue);
                }
            }

            return iValue;
        }

        /// <summary>
        /// The direct cast returns null when nothing is found and cbDefault is null. It throws
        /// InvalidCastException when the value exists with another kind, for example a REG_SZ
        /// string.
        /// </summary>
        static  public byte[] GetBinary(RegistryHive hive, string sKeyName, string sValueName, byte[] cbDefault = null)
        {
            return (byte[])GetValue(hive, sKeyName, sValueName, cbDefault);
        }

        /// <summary>
        /// Returns a new list only for a REG_MULTI_SZ value, which the registry API hands back as
        /// string[]. A missing value, or one of any other kind, gives null rather than an empty
        /// list.
        /// </summary>
        static public  List<string> GetStrings(RegistryHive hive, string sKeyName, string sValueName)
        {
            object oValue = null;
            List<string> listValues = null;

            oValue = GetValue(hive, sKeyName, sValueName);
            if (oValue != null && oValue is string[])
            {
                listValues = new List<string>();
                listValues.AddRange((string[])oValue);
            }

            return listValues;
        }

        /// <summary>
        /// Unsigned 32-bit read. A DWORD boxed as int is reinterpreted, so -1 becomes 4294967295;
        /// QWORD values keep only their low 32 bits.
        /// </summary>
        static  public uint GetUInt32(RegistryHive hive, string sKeyName, string sValueName, uint lDefault = 0)
        {
            object oValue = GetValue(hive, sKeyName, sValueName, lDefault);
            uint lValue = lDefault;

            if (oValue != null)
            {
                if (oValue is uint)
                {
                    lValue = (uint)oValue;
                }
                else if (oValue is ulong)
                {
                    lValue = (uint)(ulong)oValue;
                }
                else if (oValue is long)
                {
                    lValue = (uint)(long)oValue;
                }
                else if (oValue is int)
                {
                    lValue = (uint)(int)oValue;
                }
                else
                {
                    uint.TryParse(oValue.ToString(), out lValue);
                }
            }

            return lValue;
        }

        /// <summary>
        /// Unsigned 64-bit read whose default is declared as uint and widened. The int cast
        /// sign-extends a negative DWORD, so -1 becomes 18446744073709551615, while a long is
        /// reinterpreted bit for bit.
        /// </summary>
        static public ulong GetUInt64(RegistryHive hive, string sKeyName, string sValueName, uint lDefault = 0)
        {
            object oValue = GetValue(hive, sKeyName, sValueName, lDefault);
            ulong lValue = lDefault;

            if (oValue != null)
            {
                if (oValue is uint)
                {
                    lValue = (uint)oValue;
                }
                else if (oValue is ulong)
                {
                    lValue = (ulong)oValue;
                }
                else if (oValue is long)
                {
                    lValue = (ulong)(long)oValue;
                }
                else if (oValue is int)
                {
                    lValue = (ulong)(int)oValue;
                }
                else
                {
                    ulong.TryParse(oValue.ToString(), out lValue);
                }
            }

            return lValue;
        }

        /// <summary>
        /// A null string removes the value from the default view instead of writing, since
        /// RegistryKey.SetValue does not accept null. Any other string is stored as REG_SZ through
        /// the inferred kind.
        /// </summary>
        static public  void SetString(RegistryHive hive, string sKeyName, string sValueName, string sValue)
        {
            if (sValue == null)
            {
                DeleteKeyValue(hive, sKeyName, sValueName);
                return;
            }

            SetValue(hive, sKeyName, sValueName, sValue);
        }

        /// <summary>
        /// 64-bit view counterpart: null deletes through DeleteKeyValue64, and any other string is
        /// written through SetValue64.
        /// </summary>
        static  public void SetString64(RegistryHive hive, string sKeyName, string sValueName, string sValue)
        {
            if (sValue == null)
            {
                DeleteKeyValue64(hive, sKeyName, sValueName);
                return;
            }

            SetValue64(hive, sKeyName, sValueName, sValue);
        }

        static public  void SetStrings(RegistryHive hive, string sKeyName, string sValueName, List<string> listValues)
        {
            // An empty list is written as an empty multi-string; a null list is passed on as null.
            SetValue(hive, sKeyName, sValueName, (listValues != null ? listValues.ToArray() : null));
        }

        /// <summary>
        /// Copies the list to an array first, because the registry API infers REG_MULTI_SZ from
        /// string[]; the write goes to the 64-bit view.
        /// </summary>
        static  public void SetStrings64(RegistryHive hive, string sKeyName, string sValueName, List<string> listValues)
        {
            SetValue64(hive, sKeyName, sValueName, (listValues != null ? listValues.ToArray() : null));
        }

        static  public void SetStrings(RegistryHive hive, string sKeyName, string sValueName, string[] arrayValues)
        {
            // An empty array is written as an empty multi-string.
            SetValue(hive, sKeyName, sValueName, arrayValues);
        }

        /// <summary>
        /// Stored as REG_DWORD when the value fits in 32 bits, and as REG_QWORD when it does not.
        /// </summary>
        static  public void SetLong(RegistryHive hive, string sKeyName, string sValueName, long lValue)
        {
            // Example: 5000000000 is above int.MaxValue, 2147483647, so it is written as QWord,
            // while -1 fits and goes out as DWord.
            SetValue(hive, sKeyName, sValueName, lValue, (lValue >= int.MinValue && lValue <= int.MaxValue) ? RegistryValueKind.DWord : RegistryValueKind.QWord);
        }

        /// <summary>
        /// Goes through the private SetValue, whose int branch stores REG_DWORD.
        /// </summary>
        static  public void SetInt(RegistryHive hive, string sKeyName, string sValueName, int iValue)
        {
            SetValue(hive, sKeyName, sValueName, iValue);
        }

        /// <summary>
        /// A byte[] is stored as REG_BINARY by the inferred kind, in the default view.
        /// </summary>
        static  public void SetBinary(RegistryHive hive, string sKeyName, string sValueName, byte[] cbValue)
        {
            SetValue(hive, sKeyName, sValueName, cbValue);
        }

        /// <summary>
        /// Writes REG_BINARY in the 32-bit view through the private SetValue32.
        /// </summary>
        static  public void SetBinary32(RegistryHive hive, string sKeyName, string sValueName, byte[] cbValue)
        {
            SetValue32(hive, sKeyName, sValueName, cbValue);
        }

        /// <summary>
        /// Writes REG_BINARY in the 64-bit view through the private SetValue64.
        /// </summary>
        static  public void SetBinary64(RegistryHive hive, string sKeyName, string sValueName, byte[] cbValue)
        {
            SetValue64(hive, sKeyName, sValueName, cbValue);
        }


        /// <summary>
        /// Deletes a key and everything below it in the default view. The path needs a backslash
        /// after its first character: the part before the last backslash is opened writable as the
        /// parent, and the last segment is removed from it. Example: deleting "A\B" with child "C"
        /// first calls DeleteKey on "A\B\C", which removes C from A\B, and then removes B from A.
        /// Every failure is caught, so nothing is thrown to the caller.
        /// </summary>
        static public  void DeleteKey(RegistryHive hive, string sKeyName)
        {
            if (string.IsNullOrEmpty(sKeyName))
            {
                return;
            }

            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
                {
                    // An index of -1 (no separator) or 0 (leading separator only) skips the delete
                    // entirely.
                    int index = sKeyName.LastIndexOf("\\");
                    if (index > 0)
                    {
                        string keyname = (sKeyName.Substring(0, index));
                        string keysub = (sKeyName.Substring(index + 1));

                        // Children are deleted before the key itself, deepest first, because
                        // DeleteSubKey throws when the key still has subkeys. They are listed in
                        // the default view, the one this delete works in.
                        List<string> subks = Environment.Is64BitProcess ? GetSubKeys64(hive, sKeyName) : GetSubKeys32(hive, sKeyName);
                        if (subks != null && subks.Count > 0)
                        {
                            foreach (string ksub in subks)
                            {
                                // Each recursive call lists that child's own children again, so
                                // the walk goes as deep as the tree before any parent is removed.
                                DeleteKey(hive, (sKeyName + "\\" + ksub));
                            }
                        }

                        using (RegistryKey subKey = baseKey.OpenSubKey(keyname, true))
                        {
                            // A missing parent or leaf ends in an exception at this step, which
                            // the catch below handles.
                            subKey.DeleteSubKey(keysub);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions whose text contains "No value exists" are dropped silently; all
                // others go to the debug log.
                if (ex.ToString().IndexOf("No value exists", StringComparison.InvariantCultureIgnoreCase) < 0)
                {
                    Log.d(TAG, "DeleteKey(" + sKeyName + ")", ex);
                }
            }

        }

        /// <summary>
        /// 32-bit view version of DeleteKey. Children are listed with GetSubKeys32 and removed by
        /// recursing into DeleteKey32, so the whole walk stays in one view.
        /// </summary>
        static public  void DeleteKey32(RegistryHive hive, string sKeyName)
        {
            if (string.IsNullOrEmpty(sKeyName))
            {
                return;
            }

            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32))
                {
                    int index = sKeyName.LastIndexOf("\\");
                    if (index > 0)
                    {
                        string keyname = (sKeyName.Substring(0, index));
                        string keysub = (sKeyName.Substring(index + 1));

                        List<string> subKeys = GetSubKeys32(hive, sKeyName);
                        if (subKeys != null && subKeys.Count > 0)
                        {
                            foreach (string ksub in subKeys)
                            {
                                DeleteKey32(hive, (sKeyName + "\\" + ksub));
                            }
                        }

                        using (RegistryKey subKey = baseKey.OpenSubKey(keyname, true))
                        {
                            subKey.DeleteSubKey(keysub);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.ToString().IndexOf("No value exists", StringComparison.InvariantCultureIgnoreCase) < 0)
                {
                    Log.d(TAG, "DeleteKey(" + sKeyName + ")", ex);
                }
            }

        }

        /// <summary>
        /// 64-bit view version of DeleteKey, which lists children with GetSubKeys64 and recurses
        /// into DeleteKey64.
        /// </summary>
        public static  void DeleteKey64(RegistryHive hive, string sKeyName)
        {
            if (string.IsNullOrEmpty(sKeyName))
            {
                return;
            }

            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
                {
                    int index = sKeyName.LastIndexOf("\\");
                    if (index > 0)
                    {
                        string keyname = (sKeyName.Substring(0, index));
                        string keysub = (sKeyName.Substring(index + 1));

                        List<string> subks = GetSubKeys64(hive, sKeyName);
                        if (subks != null && subks.Count > 0)
                        {
                            foreach (string ksub in subks)
                            {
                                DeleteKey64(hive, (sKeyName + "\\" + ksub));
                            }
                        }

                        using (RegistryKey subKey = baseKey.OpenSubKey(keyname, true))
                        {
                            subKey.DeleteSubKey(keysub);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.ToString().IndexOf("No value exists", StringComparison.InvariantCultureIgnoreCase) < 0)
                {
                    Log.d(TAG, "DeleteKey(" + sKeyName + ")", ex);
                }
            }

        }

        /// <summary>
        /// Removes one value from a key in the default view. A null or empty key or value name
        /// returns without touching the registry, and a missing key does nothing. A missing value
        /// makes DeleteValue throw, which the catch absorbs, so the call still returns normally.
        /// </summary>
        public  static void DeleteKeyValue(RegistryHive hive, string sKeyName, string sValueName)
        {
            if (string.IsNullOrEmpty(sKeyName))
            {
                return;
            }

            if (string.IsNullOrEmpty(sValueName))
            {
                return;
            }

            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
                {
                    // Opened writable, because DeleteValue needs write access to the key.
                    using (RegistryKey subKey = baseKey.OpenSubKey(sKeyName, true))
                    {
                        if (subKey != null)
                        {
                            subKey.DeleteValue(sValueName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.ToString().IndexOf("No value exists", StringComparison.InvariantCultureIgnoreCase) < 0)
                {
                    Log.d(TAG, "DeleteKeyValue(" + sKeyName + ", " + sValueName + ")", ex);
                }
            }

        }

        /// <summary>
        /// 32-bit view version of DeleteKeyValue, with the same early returns and exception
        /// handling.
        /// </summary>
        public  static void DeleteKeyValue32(RegistryHive hive, string sKeyName, string sValueName)
        {
            if (string.IsNullOrEmpty(sKeyName))
            {
                return;
            }

            if (string.IsNullOrEmpty(sValueName))
            {
                return;
            }

            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32))
                {
                    using (RegistryKey subKey = baseKey.OpenSubKey(sKeyName, true))
                    {
                        if (subKey != null)
                        {
                            subKey.DeleteValue(sValueName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.ToString().IndexOf("No value exists", StringComparison.InvariantCultureIgnoreCase) < 0)
                {
                    Log.d(TAG, "DeleteKeyValue(" + sKeyName + ", " + sValueName + ")", ex);
                }
            }

        }

        /// <summary>
        /// 64-bit view version of DeleteKeyValue; SetString64 calls it when given null.
        /// </summary>
        public static void DeleteKeyValue64(RegistryHive hive, string sKeyName, string sValueName)
        {

            if (String.IsNullOrEmpty(sKeyName))
            {
                return;
            }

            if (String.IsNullOrEmpty(sValueName))
            {
                return;
            }

            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
                {
                    using (RegistryKey subKey = baseKey.OpenSubKey(sKeyName, true))
                    {
                        if (subKey != null)
                        {
                            subKey.DeleteValue(sValueName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.ToString().IndexOf("No value exists", StringComparison.InvariantCultureIgnoreCase) < 0)
                {
                    Log.d(TAG, "DeleteKeyValue(" + sKeyName + ", " + sValueName + ")", ex);
                }
            }

        }

        /// <summary>
        /// Lists child key names, preferring the 32-bit view. The result can come from either view,
        /// and it is an empty list rather than null when neither view has any children.
        /// </summary>
        public  static List<string> GetSubKeys(RegistryHive hive, string sKeyName)
        {
            List<string> keyNames = null;

            // GetSubKeys32 never returns null, so an empty list, which a key found only in the
            // 64-bit view gives, falls back to the 64-bit view.
            keyNames = GetSubKeys32(hive, sKeyName);
            if (keyNames == null || keyNames.Count == 0)
            {
                keyNames = GetSubKeys64(hive, sKeyName);
            }

            return keyNames;
        }

        /// <summary>
        /// Lists the direct child key names in the 32-bit view. A missing key gives an empty list;
        /// errors are logged, and an empty list comes back instead of an exception.
        /// </summary>
        public  static List<string> GetSubKeys32(RegistryHive hive, string sKeyName)
        {
            List<string> keyNames = new List<string>();
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32))
                {
                    using (RegistryKey subKey = baseKey.OpenSubKey(sKeyName, false))
                    {
                        // A missing key gives an empty list.
                        string[] keys = subKey?.GetSubKeyNames();
                        if (keys != null && keys.Length > 0)
                        {
                            keyNames.AddRange(keys);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Listing errors are logged at error level, whereas the delete methods use the
                // debug log.
                Log.e(TAG, "GetSubKeys(" + sKeyName + ", " + sKeyName + ")", ex);
            }

            return keyNames;
        }

        /// <summary>
        /// 64-bit view version of GetSubKeys32, with the same empty-list result for a missing key
        /// or an error; DeleteKey64 iterates over what it returns.
        /// </summary>
        public static List<string> GetSubKeys64(RegistryHive hive, string sKeyName)
        {
            List<string> keyNames = new List<string>();

            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
                {
                    using (RegistryKey subKey = baseKey.OpenSubKey(sKeyName, false))
                    {
                        if (subKey != null)
                        {
                            string[] keys = subKey.GetSubKeyNames();
                            if (keys != null && keys.Length > 0)
                            {
                                keyNames.AddRange(keys);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "GetSubKeys(" + sKeyName + ", " + sKeyName + ")", ex);
            }

            return keyNames;
        }

        /// <summary>
        /// Lists value names in the default view. A missing key or any error gives an empty list,
        /// never null.
        /// </summary>
        public  static List<string> GetValueNames(RegistryHive hive, string sKeyName)
        {
            List<string> valueNames = new List<string>();

            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
                {
                    using (RegistryKey subKey = baseKey.OpenSubKey(sKeyName, false))
                    {
                        if (subKey != null)
                        {
                            string[] names = subKey.GetValueNames();
                            if (names != null && names.Length > 0)
                            {
                                valueNames.AddRange(names);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "GetValueNames(" + sKeyName + ")", ex);
            }

            return valueNames;
        }

        /// <summary>
        /// 32-bit view version of GetValueNames, with the same empty-list rule.
        /// </summary>
        public  static List<string> GetValueNames32(RegistryHive hive, string sKeyName)
        {
            List<string> valueNames = new List<string>();

            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32))
                {
                    using (RegistryKey subKey = baseKey.OpenSubKey(sKeyName, false))
                    {
                        if (subKey != null)
                        {
                            string[] names = subKey.GetValueNames();
                            if (names != null && names.Length > 0)
                            {
                                valueNames.AddRange(names);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "GetValueNames32(" + sKeyName + ")", ex);
            }

            return valueNames;
        }

        /// <summary>
        /// 64-bit view version of GetValueNames, with the same empty-list rule.
        /// </summary>
        public  static List<string> GetValueNames64(RegistryHive hive, string sKeyName)
        {
            List<string> valueNames = new List<string>();

            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
                {
                    using (RegistryKey subKey = baseKey.OpenSubKey(sKeyName, false))
                    {
                        if (subKey != null)
                        {
                            string[] names = subKey.GetValueNames();
                            if (names != null && names.Length > 0)
                            {
                                valueNames.AddRange(names);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "GetValueNames64(" + sKeyName + ")", ex);
            }

            return valueNames;
        }

        /// <summary>
        /// True when the key opens in either view, checking the 64-bit view first; the result does
        /// not say which view holds it.
        /// </summary>
        public  static bool IsKey(RegistryHive hive, string sKeyName)
        {
            bool bIsKey = IsKey64(hive, sKeyName);
            if (!bIsKey)
            {
                bIsKey = IsKey32(hive, sKeyName);
            }

            return bIsKey;
        }

        /// <summary>
        /// Opens the key read-only in the 64-bit view. There is no try block, so an access error
        /// from OpenSubKey reaches the caller instead of giving false.
        /// </summary>
        public  static bool IsKey64(RegistryHive hive, string sKeyName)
        {
            bool bIsKey = false;

            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            {
                using (RegistryKey subKey = baseKey.OpenSubKey(sKeyName))
                {
                    if (subKey != null)
                    {
                        bIsKey = true;
                        subKey.Close();
                        subKey.Dispose();
                    }
                }
            }

            return bIsKey;
        }

        /// <summary>
        /// 32-bit view existence check; like IsKey64, it lets exceptions from OpenSubKey through.
        /// </summary>
        public  static bool IsKey32(RegistryHive hive, string sKeyName)
        {
            bool bIsKey = false;

            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32))
            {
                using (RegistryKey subKey = baseKey.OpenSubKey(sKeyName))
                {
                    if (subKey != null)
                    {
                        bIsKey = true;
                        subKey.Close();
                        subKey.Dispose();
                    }
                }
            }

            return bIsKey;
        }

        /// <summary>
        /// True when the named value exists under the key in either view, checking the 64-bit view
        /// first.
        /// </summary>
        public static  bool IsKeyValue(RegistryHive hive, string sKeyName, string sValueName)
        {
            bool bIsValue = IsKeyValue64(hive, sKeyName, sValueName);
            if (!bIsValue)
            {
                bIsValue = IsKeyValue32(hive, sKeyName, sValueName);
            }

            return bIsValue;
        }

        public static  bool IsKeyValue64(RegistryHive hive, string sKeyName, string sValueName)
        {
            bool bIsValue = false;

            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            {
                using (RegistryKey subKey = baseKey.OpenSubKey(sKeyName))
                {
                    if (subKey != null)
                    {
                        // LINQ's Contains compares with the default string equality, which is
                        // ordinal and case-sensitive, so the name must match the stored case
                        // exactly.
                        bIsValue = subKey.GetValueNames().Contains(sValueName);
                        subKey.Close();
                        subKey.Dispose();
                    }
                }
            }

            return bIsValue;
        }

        /// <summary>
        /// 32-bit view counterpart of IsKeyValue64, with the same case-sensitive name match and no
        /// exception handling.
        /// </summary>
        public  static bool IsKeyValue32(RegistryHive hive, string sKeyName, string sValueName)
        {
            bool bIsValue = false;

            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32))
            {
                using (RegistryKey subKey = baseKey.OpenSubKey(sKeyName))
                {
                    if (subKey != null)
                    {
                        bIsValue = subKey.GetValueNames().Contains(sValueName);
                        subKey.Close();
                        subKey.Dispose();
                    }
                }
            }

            return bIsValue;
        }
    }
}
