using Microsoft.Win32;
using System.IO;
using WinDebloat.Helpers;
using Xunit;

// The tests share the registry, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WinDebloat.Tests
{
    public class RegFileDataTests
    {
        private const string KEY = @"Software\WinDebloatTests\RegFileData";

        private static RegFileData LoadText(string sText)
        {
            string sFile = Path.GetTempFileName();
            File.WriteAllText(sFile, sText);
            try
            {
                return RegFileData.LoadFile(sFile);
            }
            finally
            {
                File.Delete(sFile);
            }
        }

        [Fact]
        public void LoadFile_ParsesEachValueForm_AndApplyPutsThemInPlace()
        {
            Registry.CurrentUser.DeleteSubKeyTree(KEY, false);
            using (RegistryKey oKey = Registry.CurrentUser.CreateSubKey(KEY))
            {
                oKey.SetValue("Gone", "old");
                oKey.CreateSubKey("Sub").Dispose();
            }

            RegFileData oData = LoadText(
                "Windows Registry Editor Version 5.00\r\n\r\n" +
                "; a comment\r\n" +
                "[HKEY_CURRENT_USER\\" + KEY + "]\r\n" +
                "@=\"default\"\r\n" +
                "\"Str\"=\"text\"\r\n" +
                "\"Dw\"=dword:0000001f\r\n" +
                "\"Qw\"=hex(b):01,00,00,00,00,00,00,00\r\n" +
                "\"Bin\"=hex:01,02,\\\r\n" +
                "  03\r\n" +
                "\"One\"=hex:01\r\n" +
                "\"Multi\"=hex(7):41,00,00,00,42,00,00,00,00,00\r\n" +
                "\"Exp\"=hex(2):41,00,42,00,00,00\r\n" +
                "\"C:\\\\Tools\\\\app.exe\"=\"\\\"C:\\\\Tools\\\\app.exe\\\" /min\"\r\n" +
                "\"NoStrings\"=hex(7):00,00\r\n" +
                "\"Gone\"=-\r\n\r\n" +
                "[-HKEY_CURRENT_USER\\" + KEY + "\\Sub]\r\n");

            Assert.NotNull(oData);
            Assert.Equal(2, oData.Entries.Count);
            RegFileData.RegEntry oEntry = oData.Entries[0];
            Assert.Equal(RegistryHive.CurrentUser, oEntry.Root);
            Assert.Equal(KEY, oEntry.Address);
            Assert.Equal(11, oEntry.Values.Count);
            Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])oEntry.Values[4].Value);
            Assert.True(oEntry.Values[10].Delete);
            Assert.True(oData.Entries[1].Delete);
            Assert.Equal(KEY + "\\Sub", oData.Entries[1].Address);
            Assert.False(oData.IsEnabled);

            oData.Apply();

            Assert.True(oData.IsEnabled);
            using (RegistryKey oKey = Registry.CurrentUser.OpenSubKey(KEY))
            {
                Assert.Equal("default", oKey.GetValue(""));
                Assert.Equal("text", oKey.GetValue("Str"));
                Assert.Equal(31, oKey.GetValue("Dw"));
                Assert.Equal(1L, oKey.GetValue("Qw"));
                Assert.Equal(new byte[] { 1, 2, 3 }, oKey.GetValue("Bin"));
                Assert.Equal(new byte[] { 1 }, oKey.GetValue("One"));
                Assert.Equal(new[] { "A", "B" }, oKey.GetValue("Multi"));
                Assert.Equal("AB", oKey.GetValue("Exp"));
                Assert.Equal("\"C:\\Tools\\app.exe\" /min", oKey.GetValue("C:\\Tools\\app.exe"));
                Assert.Equal(new string[0], oKey.GetValue("NoStrings"));
                Assert.Null(oKey.GetValue("Gone"));
                Assert.Null(oKey.OpenSubKey("Sub"));
            }
        }

        [Fact]
        public void RegEntry_IsEnabled_FollowsMajorityOfValues()
        {
            string sKey = KEY + "Majority";
            Registry.CurrentUser.DeleteSubKeyTree(sKey, false);
            using (RegistryKey oKey = Registry.CurrentUser.CreateSubKey(sKey))
            {
                oKey.SetValue("A", 1, RegistryValueKind.DWord);
                oKey.SetValue("B", 1, RegistryValueKind.DWord);
            }

            // A and B are in place; C and D are missing.
            Assert.True(Entry(sKey, "A", "B", "C").IsEnabled);
            Assert.True(Entry(sKey, "A", "B", "C", "D").IsEnabled);
            Assert.False(Entry(sKey, "A", "C", "D").IsEnabled);
            Assert.False(Entry(sKey, "C").IsEnabled);
        }

        private static RegFileData.RegEntry Entry(string sKey, params string[] sNames)
        {
            RegFileData.RegEntry oEntry = new RegFileData.RegEntry { Root = RegistryHive.CurrentUser, Address = sKey };
            foreach (string sName in sNames)
            {
                oEntry.Values.Add(new RegFileData.RegValue { Entry = oEntry, Name = sName, Value = 1u, ValueType = RegFileData.ValueType.DWORD });
            }
            return oEntry;
        }

        [Fact]
        public void LoadFile_ValueBeforeAnyKey_ReturnsNull()
        {
            Assert.Null(LoadText("\"Str\"=\"text\"\r\n[HKEY_CURRENT_USER\\" + KEY + "]\r\n"));
        }
    }
}
