/*
 * Tests Cfunction's Base64 encoding, its reading of the Windows install date from the registry,
 * and how its installed-application list filters, deduplicates and dates uninstall entries. xUnit
 * builds a fresh instance per test, so the constructor seeds InstallDate before each one.
 * WriteEntry records each key it creates in written, and Dispose deletes those trees, removes
 * InstallDate and restores TZ, so no registry or time zone state carries over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace ValidateRegister.Tests
{
    /// <summary>
    /// Runs against Mono's file-backed registry. Every test sets the Windows install date, and
    /// Dispose removes that value and the uninstall keys that the tests write and restores the
    /// time zone.
    /// </summary>
    public class CfunctionTests : IDisposable
    {
        const string CurrentVersion = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        const string Wow6432Uninstall = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
        /// <summary>
        /// Day of the seeded InstallDate, one second before UTC midnight, so reading it in any zone
        /// east of UTC would give 2020/09/14 instead.
        /// </summary>
        const string WindowsInstallDate = "2020/09/13";

        readonly List<Tuple<RegistryKey, string>> written = new List<Tuple<RegistryKey, string>>();
        /// <summary>
        /// Captured before any test changes it; if TZ was unset this is null, and setting null in
        /// Dispose removes the variable again.
        /// </summary>
        readonly string timeZone = Environment.GetEnvironmentVariable("TZ");

        public CfunctionTests()
        {
            // 23:59:59 UTC on 2020-09-13.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(CurrentVersion))
                key.SetValue("InstallDate", 1600041599);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TZ", timeZone);
            // TimeZoneInfo caches the local zone, so without this later tests would keep the zone
            // a test set.
            TimeZoneInfo.ClearCachedData();
            // OpenSubKey gives null if the key is gone, hence key?; the false arguments keep an
            // absent value or tree from throwing.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CurrentVersion, true))
                key?.DeleteValue("InstallDate", false);
            foreach (var entry in written)
                entry.Item1.DeleteSubKeyTree(entry.Item2, false);
        }

        /// <summary>
        /// namesAndValues alternates value name and data, so its length must be even or i + 1 runs
        /// past the end; an int is stored as a DWORD, a string as a string value.
        /// </summary>
        void WriteEntry(RegistryKey hive, string uninstallPath, string keyName, params object[] namesAndValues)
        {
            string path = uninstallPath + "\\" + keyName;
            written.Add(Tuple.Create(hive, path));
            using (RegistryKey key = hive.CreateSubKey(path))
                for (int i = 0; i < namesAndValues.Length; i += 2)
                    key.SetValue((string)namesAndValues[i], namesAndValues[i + 1]);
        }

        [Fact]
        public void Base64EncodeGivesTheBarcodeAsPosted()
        {
            Assert.Equal("OVM3MTU4NDIyMjQyWk0zMDAwMjI3", Cfunction.Base64Encode("9S7158422242ZM3000227"));
        }

        [Fact]
        public void GetWindowsInstallDateGivesTheUtcDay()
        {
            Assert.Equal(WindowsInstallDate, Cfunction.GetWindowsInstallDate());
        }

        [Fact]
        public void GetInstalledApplicationListFiltersAndDatesEntries()
        {
            RegistryKey user = Registry.CurrentUser, machine = Registry.LocalMachine;
            WriteEntry(user, Uninstall, "VRTestKept", "DisplayName", "VRTest Kept", "DisplayVersion", "1.0", "InstallDate", "20200131");
            // Differs only in case from VRTEST TWICE below; the test expects this current-user 3.0
            // row and no machine row.
            WriteEntry(user, Uninstall, "VRTestTwice", "DisplayName", "VRTest Twice", "DisplayVersion", "3.0");
            WriteEntry(user, Uninstall, "VRTestComma", "DisplayName", "Acme, Viewer", "DisplayVersion", "3.1");
            WriteEntry(machine, Uninstall, "VRTestTwiceMachine", "DisplayName", "VRTEST TWICE", "DisplayVersion", "2.0");
            WriteEntry(machine, Uninstall, "VRTestCommaMachine", "DisplayName", "ACME, VIEWER", "DisplayVersion", "2.0");
            WriteEntry(machine, Uninstall, "VRTestUpdate", "DisplayName", "VRTest Update", "DisplayVersion", "1", "ReleaseType", "Update");
            WriteEntry(machine, Uninstall, "VRTestChild", "DisplayName", "VRTest Child", "DisplayVersion", "1", "ParentDisplayName", "VRTest Kept");
            // SystemComponent 1 hides an entry, while the 0 on VRTest Visible does not.
            WriteEntry(machine, Uninstall, "VRTestSystem", "DisplayName", "VRTest System", "DisplayVersion", "1", "SystemComponent", 1);
            WriteEntry(machine, Uninstall, "VRTestVisible", "DisplayName", "VRTest Visible", "DisplayVersion", "1", "SystemComponent", 0, "InstallDate", "20210101");
            WriteEntry(machine, Uninstall, "VRTestNoVersion", "DisplayName", "VRTest NoVersion");
            // Kept despite having no DisplayVersion: the expected row adds a prefix to the name, a
            // single space as version and the Windows install date.
            WriteEntry(machine, Uninstall, "VRTestGame", "DisplayName", "VRTest Game", "Publisher", "Electronic Arts");
            // The uninstall command names a file that does not exist, and the expected row falls
            // back to the Windows install date.
            WriteEntry(machine, Wow6432Uninstall, "VRTestWow", "DisplayName", "VRTest Wow", "DisplayVersion", "2", "UninstallString", @"""C:\VRTest\missing.exe"" /x");

            // West of UTC, the 1601 time that FileInfo gives a missing file falls in 1600 locally.
            Environment.SetEnvironmentVariable("TZ", "America/New_York");
            TimeZoneInfo.ClearCachedData();
            List<Driver> list = Cfunction.GetInstalledApplicationList();
            // Joins every matching entry, so a duplicate lengthens the string and no match gives
            // an empty one, either failing the check.
            Func<string, string> row = name => string.Join(",", list.Where(d => d.DisplayName == name).Select(d => d.DisplayName + "," + d.DisplayVersion + "," + d.InstallDate));

            Assert.Equal("VRTest Kept,1.0,2020/01/31", row("VRTest Kept"));
            Assert.Equal("VRTest Twice,3.0,", row("VRTest Twice"));
            // A comma becomes a space before the name is compared with those already listed.
            Assert.Equal("Acme  Viewer,3.1,", row("Acme  Viewer"));
            Assert.Equal("VRTest Visible,1,2021/01/01", row("VRTest Visible"));
            Assert.Equal("Orgin – VRTest Game, ," + WindowsInstallDate, row("Orgin – VRTest Game"));
            Assert.Equal("VRTest Wow,2," + WindowsInstallDate, row("VRTest Wow"));
            Assert.DoesNotContain(list, d => new[] { "VRTEST TWICE", "ACME  VIEWER", "VRTest Update", "VRTest Child", "VRTest System", "VRTest NoVersion" }.Contains(d.DisplayName));
        }
    }
}
