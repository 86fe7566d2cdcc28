/*
 * Gathers machine facts for the log: model name, identifying number and OS caption through WMI,
 * the Windows install date from the registry, an image version from OEM files, and two inventories
 * of installed software. Most getters catch their own errors and return a default, so a failed
 * query gives an empty or placeholder field rather than an exception. The desktop inventory walks
 * uninstall registry keys through QueryRegistryKeyForUninstall and ProcessRegKey, which filter
 * entries, drop repeated names and rewrite dates as yyyy/MM/dd. The store inventory asks
 * PackageManager for the current user's packages. GetHdiVersion turns file-system redirection off
 * before its reads and back on afterwards.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Management;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using Windows.Management.Deployment;
using System.Security.Principal;
using System.Linq;

namespace ValidateRegister
{
    class Cfunction
    {
        [DllImport("wininet", CharSet = CharSet.Auto)]
        public static extern bool InternetGetConnectedState(out int conState, int reserved);

        public static bool IsConnectedToInternet()
        {
            int connectionState = 0;
            // Zero is passed as the second argument, and only the boolean result decides; the
            // connection flags written to connectionState are discarded.
            return InternetGetConnectedState(out connectionState, 0);
        }

        /// <summary>
        /// Returns the Name of the first Win32_ComputerSystemProduct instance. The result is an
        /// empty string when the query throws or returns no instance, because the loop stops after
        /// one object.
        /// </summary>
        public static string GetMarketingName()
        {
            string MarketingName = "";
            try
            {
                String queryString = "SELECT * FROM Win32_ComputerSystemProduct";
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", queryString);
                foreach (ManagementObject managementObject in searcher.Get())
                {
                    MarketingName = Convert.ToString(managementObject["Name"]);
                    break;
                }

            }
            catch (Exception ex)
            {
            }
            return MarketingName;
        }

        /// <summary>
        /// Runs the same query as GetMarketingName but reads IdentifyingNumber. It keeps FFFFFFFF
        /// as the result when nothing is found or the query throws.
        /// </summary>
        public static string GetProductInfo()
        {
            string ProductNumber = "FFFFFFFF";
            try
            {
                string queryString = "SELECT * FROM Win32_ComputerSystemProduct";
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", queryString))
                {
                    foreach (ManagementObject managementObject in searcher.Get())
                    {
                        ProductNumber = Convert.ToString(managementObject["IdentifyingNumber"]);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return ProductNumber;
        }

        /// <summary>
        /// Switching redirection off lets a 32-bit process reach the real system folder instead of
        /// the redirected one. The switch applies to the calling thread until it is switched back.
        /// </summary>
        [DllImport("Kernel32.dll")]
        static extern bool Wow64EnableWow64FsRedirection(Boolean Wow64FsEnableRedirection);

        /// <summary>
        /// Base64 of the UTF-8 bytes; for example "AB" (bytes 0x41 0x42) becomes "QUI=".
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Returns an image identifier read from files under System32\oobe\OEM. The registry
        /// ProductName chooses the source: Releasenote.txt when it contains a 7, otherwise two text
        /// files in the Log subfolder. An empty result means nothing was found, and CWebClient then
        /// marks the log file non-OEM.
        /// </summary>
        internal static string GetHdiVersion()
        {
            string strReturn = "";
            try
            {
                // Redirection must be off before the Directory.Exists and File checks, because the
                // same path string would otherwise resolve to the redirected folder.
                Wow64EnableWow64FsRedirection(false);
                String oem_path = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\oobe\\OEM";
                if (Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "ProductName", "").ToString().Contains("7"))
                {
                    if (Directory.Exists(oem_path) && File.Exists(Path.Combine(oem_path, "Releasenote.txt")))
                    {
                        IEnumerable<string> lines = File.ReadLines(Path.Combine(oem_path, "Releasenote.txt"));
                        foreach (string st in lines)
                        {
                            if (st.Contains("Version:"))
                            {
                                strReturn = st.Replace("Version:", "");
                            }
                            else if(st.Contains("PN:"))
                            {
                                // A PN: line puts its text before any version already found. For
                                // example, "Version:1" followed by "PN:X" gives "X 1". A later
                                // Version: line replaces everything gathered so far.
                                if(strReturn!="")
                                    strReturn = st.Replace("PN:", "")+" "+ strReturn;
                                else
                                    strReturn = st.Replace("PN:", "");
                            }
                        }
                    }
                }
                else
                {
                    oem_path = oem_path + "\\Log";
                    if (Directory.Exists(oem_path) && File.Exists(Path.Combine(oem_path, "HddImageSN.txt")) && File.Exists(Path.Combine(oem_path, "HDIver.txt")))
                    {
                        // The serial and the version are joined with CRLF, so the returned value
                        // spans two lines.
                        strReturn = File.ReadAllText(Path.Combine(oem_path, "HddImageSN.txt")).Trim() + "\r\n" + File.ReadAllText(Path.Combine(oem_path, "HDIver.txt")).Trim();
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Both the normal path and the caught-exception path reach this line, so redirection
            // is restored even when a read fails.
            Wow64EnableWow64FsRedirection(true);
            return strReturn;
        }

        /// <summary>
        /// Starts at the earliest date. GetInstalledUWPList raises it to any package install date
        /// that parses as later.
        /// </summary>
        internal static DateTime UWPInstallDate = DateTime.MinValue;
        /// <summary>
        /// Lists the store packages registered to the current user's SID, one Driver per package,
        /// sorted by name. If PackageManager throws, the list is empty. A package whose Id or
        /// Version throws is skipped, and the remaining packages are still listed.
        /// </summary>
        internal static List<Driver> GetInstalledUWPList()
        {
            List<Driver> ListInReg = new List<Driver> { };
            IEnumerable<Windows.ApplicationModel.Package> packages = null;
            
            try
            {
                PackageManager pm = new PackageManager();
                packages = pm.FindPackagesForUser(WindowsIdentity.GetCurrent().User.Value);
            }
            catch (Exception ex)
            {
            }

            // A null here means the PackageManager call failed, so the method returns an empty
            // list.
            if(packages!=null)
            {
                foreach (var package in packages)
                {
                    if (package != null)
                    {
                        try
                        {
                            Driver drvTemp = new Driver();
                            drvTemp.DisplayName = package.Id.Name;
                            drvTemp.DisplayVersion = package.Id.Version.Major + "." + package.Id.Version.Minor + "." + package.Id.Version.Build + "." + package.Id.Version.Revision;
                            try
                            {
                                // The formatted date is parsed back with Convert.ToDateTime in the
                                // current culture before the comparison. If either step throws,
                                // the date is left empty and the package is still added.
                                drvTemp.InstallDate = package.InstalledDate.ToString("yyyy/MM/dd");
                                if (UWPInstallDate < Convert.ToDateTime(drvTemp.InstallDate))
                                    UWPInstallDate = Convert.ToDateTime(drvTemp.InstallDate);
                            }
                            catch
                            {
                                drvTemp.InstallDate = "";
                            }

                            ListInReg.Add(drvTemp);
                        }
                        catch
                        {

                        }
                    }
                }
            }
            // DisplayName is compared with the culture-sensitive string CompareTo, so the order
            // follows the current culture.
            ListInReg.Sort(delegate (Driver x, Driver y)
            {
                return x.DisplayName.CompareTo(y.DisplayName);
            });
            return ListInReg;
        }

        /// <summary>
        /// Builds the desktop-program list from up to three uninstall keys, in order: current user,
        /// the 64-bit machine view, then the Wow6432Node branch on 64-bit Windows. The order
        /// matters because ProcessRegKey keeps only the first entry for each name. A per-user entry
        /// therefore wins over a machine entry with the same name.
        /// </summary>
        internal static List<Driver> GetInstalledApplicationList()
        {
            List<Driver> DriversListInReg = new List<Driver> { };
            // RegistryView.Registry64 reads the 64-bit view even from a 32-bit process. The
            // explicit Wow6432Node path below is therefore what reaches 32-bit entries.
            RegistryKey key = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, RegistryView.Registry64);

            //使用者的App
            QueryRegistryKeyForUninstall(key.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"), ref DriversListInReg, false);

            key = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry64);
            //Program and Features
            QueryRegistryKeyForUninstall(key.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"), ref DriversListInReg, false);
            if (Environment.Is64BitOperatingSystem)
                QueryRegistryKeyForUninstall(key.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"), ref DriversListInReg, true);

            return DriversListInReg;
        }

        /// <summary>
        /// Hands every subkey of an uninstall key to ProcessRegKey, which appends to the shared
        /// list. A null key, meaning the path was absent, adds nothing. An exception stops the
        /// walk, and entries already added stay in the list.
        /// </summary>
        internal static void QueryRegistryKeyForUninstall(RegistryKey key, ref List<Driver> DriversListInReg
            , bool Wow6432Node)
        {
            if (key is null)
                return;

            try
            {
                foreach (var k in key.GetSubKeyNames())
                {
                    // The subkey is disposed right after processing, so ProcessRegKey must read
                    // everything it needs before it returns.
                    using (RegistryKey subkey = key.OpenSubKey(k))
                    {
                        ProcessRegKey(ref DriversListInReg, Wow6432Node, k, subkey);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Turns one uninstall subkey into a Driver and appends it only when all of these hold: it
        /// has a DisplayName and a DisplayVersion, no ReleaseType, no ParentDisplayName, a
        /// SystemComponent that is absent or 0, and a name not yet in the list (ignoring case). The
        /// list is the only state it changes.
        /// </summary>
        internal static void ProcessRegKey(ref List<Driver> DriversListInReg, bool Wow6432Node, string keyName, RegistryKey subkey)
        {
            Driver drvTemp = null;

            // Subkeys whose path holds either of these two markers get a labelled name, a
            // single-space version so the version check below passes, and the Windows install
            // date.
            if (subkey.Name.Contains("Steam App") || subkey.Name.Contains("Uplay Install"))
            {
                drvTemp = new Driver
                {
                    DisplayName = (subkey.Name.Contains("Steam App") ? "Steam – " : "Uplay - ") + subkey.GetValue("DisplayName"),
                    DisplayVersion = " ",
                    InstallDate = GetWindowsInstallDate(),
                    Publisher = null,
                    ReleaseType = null,
                    ParentDisplayName = null,
                    SystemComponent = 0,
                    UninstallString = null
                };

            }
            else
            {
                // The as casts turn values of any other registry type into null, so a numeric
                // InstallDate reads as missing. SystemComponent is read as a DWORD, which arrives
                // as a boxed int.
                drvTemp = new Driver
                {
                    DisplayName = subkey.GetValue("DisplayName") as string,
                    DisplayVersion = subkey.GetValue("DisplayVersion") as string,
                    InstallDate = subkey.GetValue("InstallDate") as string,
                    Publisher = subkey.GetValue("Publisher") as string,
                    ReleaseType = subkey.GetValue("ReleaseType") as string,
                    ParentDisplayName = subkey.GetValue("ParentDisplayName") as string,
                    SystemComponent = subkey.GetValue("SystemComponent") as int?,
                    UninstallString = subkey.GetValue("UninstallString") as string,
                };
            }

            // Entries from the three listed publishers get the same defaults as the marker entries
            // above: a space for a missing version and the Windows install date for a missing
            // date. Only the first publisher also gets a name prefix.
            if (!string.IsNullOrEmpty(drvTemp.Publisher))
            {
                if (drvTemp.Publisher.Contains("Electronic Arts") || drvTemp.Publisher.Contains("GOG.com")
                    || drvTemp.Publisher.Contains("Blizzard Entertainment"))
                {
                    if (drvTemp.Publisher.Contains("Electronic Arts"))
                        drvTemp.DisplayName = "Orgin – " + drvTemp.DisplayName;

                    if (string.IsNullOrEmpty(drvTemp.DisplayVersion))
                        drvTemp.DisplayVersion = " ";

                    if (string.IsNullOrEmpty(drvTemp.InstallDate))
                        drvTemp.InstallDate = GetWindowsInstallDate();
                }
            }



            // Excludes updates (ReleaseType), child components (ParentDisplayName) and entries
            // with a nonzero SystemComponent. A SystemComponent of 0 or a missing value keeps the
            // entry.
            if (!string.IsNullOrEmpty(drvTemp.DisplayName) && string.IsNullOrEmpty(drvTemp.ReleaseType)
                && string.IsNullOrEmpty(drvTemp.ParentDisplayName) && !(drvTemp.SystemComponent != null && drvTemp.SystemComponent != 0))
            {    //Name及Version 存在的才要輸出
                if (!string.IsNullOrEmpty(drvTemp.DisplayName) && !string.IsNullOrEmpty(drvTemp.DisplayVersion))
                {
                    // Commas become spaces because the caller writes each entry as a
                    // comma-separated name, version and date row.
                    drvTemp.DisplayName = drvTemp.DisplayName.Replace(",", " ");
                    // A name already in the list, compared ignoring case, is skipped, so the first
                    // key walked wins.
                    if (!DriversListInReg.Exists(x => x.DisplayName.Equals(drvTemp.DisplayName, StringComparison.OrdinalIgnoreCase)))
                    {
                        //加入庫存日期
                        if (string.IsNullOrEmpty(drvTemp.InstallDate))
                        {
                            // Without an InstallDate, the date is taken from the last access time
                            // of the executable named in UninstallString. Any exception in this
                            // block, such as a missing UninstallString, leaves the date empty, and
                            // the entry is still added below.
                            try
                            {
                                string[] arr_uninst = null;
                                string detect_full_path = "C:";
                                Regex searchTerm = new Regex(detect_full_path);

                                MatchCollection matches = searchTerm.Matches(drvTemp.UninstallString.ToUpper());
                                // When the uppercased string contains C: two or more times, only
                                // the text after the last C: is split, so the last path wins. For
                                // example, "C:\Tool\x.exe C:\App\y.exe" yields C:\App\y.exe.
                                if (matches.Count >= 2)
                                {
                                    string[] s_path = Regex.Split(drvTemp.UninstallString, detect_full_path, RegexOptions.IgnoreCase);
                                    if (s_path.Length >= 2)
                                        arr_uninst = s_path[s_path.Length - 1].Split('\\');
                                    else
                                        arr_uninst = drvTemp.UninstallString.Split('\\');
                                }
                                else
                                {
                                    arr_uninst = drvTemp.UninstallString.Split('\\');
                                }

                                for (int i = 1; i < arr_uninst.Length; i++)
                                {
                                    if (arr_uninst[i].ToLower().Contains(".exe"))
                                    {
                                        detect_full_path = detect_full_path + "\\" + arr_uninst[i].Replace("\"", "").Substring(0, arr_uninst[i].Replace("\"", "").IndexOf(".exe", StringComparison.OrdinalIgnoreCase)) + ".exe";
                                        break;
                                    }
                                    else
                                        detect_full_path = detect_full_path + "\\" + arr_uninst[i].Replace("\"", "");
                                }

                                // Cuts the path at the first comma or forward slash, which are
                                // left over when no segment contained .exe. For example,
                                // C:\App\setup,0 becomes C:\App\setup.
                                if (detect_full_path.IndexOf(',') > 0)
                                    detect_full_path = detect_full_path.Remove(detect_full_path.IndexOf(','));
                                if (detect_full_path.IndexOf('/') > 0)
                                    detect_full_path = detect_full_path.Remove(detect_full_path.IndexOf('/'));

                                FileInfo info = new FileInfo(detect_full_path);
                                drvTemp.InstallDate = info.LastAccessTime.ToString("yyyy/MM/dd");
                                // FileInfo reports a UTC time at the start of 1601 for a file
                                // that does not exist, so the Windows install date is used instead.
                                if (info.LastAccessTimeUtc.Year == 1601)
                                    drvTemp.InstallDate = GetWindowsInstallDate();
                            }
                            catch
                            {

                            }
                        }
                        else
                        {   //有提供庫存時間格式轉換
                            try
                            {
                                // Rewrites a registry value in yyyyMMdd form into the yyyy/MM/dd
                                // pattern. A value in any other form stays unchanged because the
                                // parse exception is caught.
                                drvTemp.InstallDate = DateTime.ParseExact(drvTemp.InstallDate,
                                    "yyyyMMdd"
                                    , System.Globalization.CultureInfo.CurrentCulture).ToString("yyyy/MM/dd");
                            }
                            catch
                            {

                            }
                        }
                        DriversListInReg.Add(drvTemp);
                    }
                }
            }
        }

        /// <summary>
        /// The registry InstallDate holds seconds since the Unix epoch. They are added to the epoch
        /// in UTC, so 86400 gives the day after the epoch, and the formatted day is the UTC day. A
        /// missing value gives today's local date.
        /// </summary>
        public static string GetWindowsInstallDate()
        {
            string strDate = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "InstallDate", "").ToString();
            string strReturn = DateTime.Now.ToString("yyyy/MM/dd");
            if (strDate != ""){
                DateTime start = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                strReturn = start.AddSeconds(Convert.ToInt64(strDate)).ToString("yyyy/MM/dd");
            }

            return strReturn;
        }

        /// <summary>
        /// Returns the Caption of the first Win32_OperatingSystem instance, or an empty string when
        /// the query fails.
        /// </summary>
        public static string GetOsInfo()
        {
            string OSVersion = "";
            try
            {
                string queryString = "SELECT * FROM Win32_OperatingSystem";
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", queryString);
                foreach (ManagementObject managementObject in searcher.Get())
                {
                    OSVersion = Convert.ToString(managementObject["Caption"]);
                    break;
                }
            }
            catch (Exception ex)
            {
            }
            return OSVersion;
        }
    }
}
