/*
 * Posts the Base64 barcode to the registration server, then in the completion handler builds the
 * log text from Cfunction facts and registry values and writes it as a CSV named after the barcode
 * in the startup folder. The shared client_Post field links the start call to the handler, which
 * disposes it. A reply of y logs only the summary. Any other reply also lists store packages and
 * programs, and shows a notice when either of two named components is installed. The handler ends
 * the process on every path.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using Microsoft.Win32;
using System.Windows.Forms;

namespace ValidateRegister
{
    public class CWebClient
    {
        /// <summary>
        /// Created in CheckServerHasRecord and disposed in the completion handler.
        /// </summary>
        static WebClient client_Post = null;

        public static void CheckServerHasRecord()
        {
            string strURI = "https://register.example/ap_register/nb_check/";
            client_Post = new WebClient();
            // Uses the system proxy with the logged-on user's credentials, so the post can pass
            // through a proxy that requires authentication.
            IWebProxy systemWebProxy = WebRequest.GetSystemWebProxy();
            systemWebProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
            client_Post.Proxy = systemWebProxy;
            client_Post.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
            client_Post.Encoding = Encoding.UTF8;
            client_Post.UploadValuesCompleted += new UploadValuesCompletedEventHandler(client_UploadValuesCompleted);
            try
            {
                NameValueCollection parameters = new NameValueCollection();
                parameters.Add("b", Cfunction.Base64Encode(App.str_Barcode));

                // Sends the Base64 barcode as form field b. The call returns at once, and the
                // reply arrives in client_UploadValuesCompleted.
                client_Post.UploadValuesAsync(new Uri(strURI), parameters);
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Runs once the upload finishes or fails. On error, the server feedback is empty and the
        /// error text is appended to the log. No file is written then, because both writes require
        /// a result.
        /// </summary>
        static void client_UploadValuesCompleted(object sender, UploadValuesCompletedEventArgs e)
        {
            client_Post.Dispose();
            string strResult = e.Error == null ? Encoding.UTF8.GetString(e.Result) : "";
            var ansConvertStringBulder = new StringBuilder();
            ansConvertStringBulder.Append(Cfunction.GetMarketingName() + " / " + App.str_Barcode + Environment.NewLine);
            ansConvertStringBulder.Append("OS version: " + Cfunction.GetOsInfo() + Environment.NewLine);
            ansConvertStringBulder.Append("Windows Install Date: " + Cfunction.GetWindowsInstallDate() + Environment.NewLine);
            ansConvertStringBulder.Append("Server feedback: " + strResult + Environment.NewLine);

            // A missing value is logged as a not-found line rather than skipped, so every log has
            // the same rows.
            if (Registry.GetValue(App.str_OnePELRAVEL, "registerSuccess", null) == null)
                ansConvertStringBulder.Append("User buy registerSuccess not found." + Environment.NewLine);
            else
                ansConvertStringBulder.Append("User buy register value: " + Registry.GetValue(App.str_OnePELRAVEL, "registerSuccess", null).ToString() + Environment.NewLine);

            if (Registry.GetValue(App.str_OnePELRAVEL, "BootTime", null) != null)
            {
                string str_time = Registry.GetValue(App.str_OnePELRAVEL, "BootTime", null).ToString();
                // BootTime is parsed in the current culture and written with the invariant
                // culture, so its separators are always slashes.
                str_time = DateTime.Parse(str_time).ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture);
                ansConvertStringBulder.Append("Boot time: " + str_time + Environment.NewLine);
            }
            else
                ansConvertStringBulder.Append("Boot time not found." + Environment.NewLine);

            if (Registry.GetValue(App.str_NBFoundation_registry, "NewVer", null) != null)
                ansConvertStringBulder.Append("Hotfix version: " + Registry.GetValue(App.str_NBFoundation_registry, "NewVer", "1").ToString() + Environment.NewLine);
            else
                ansConvertStringBulder.Append("Hotfix version not found." + Environment.NewLine);

            // A LoopRestart value equal to the string true is logged as First boot: false; any
            // other value that is present is logged as true.
            if (Registry.GetValue(App.str_NBFoundation_registry, "LoopRestart", null) != null)
                if("true".Equals(Registry.GetValue(App.str_NBFoundation_registry, "LoopRestart", "true")))
                    ansConvertStringBulder.Append("First boot: false" + Environment.NewLine);
                else
                    ansConvertStringBulder.Append("First boot: true" + Environment.NewLine);
            else
                ansConvertStringBulder.Append("First boot not found." + Environment.NewLine);

            if (e.Error != null)
                ansConvertStringBulder.Append("UploadValues error: " + e.Error.ToString() + Environment.NewLine);

            ansConvertStringBulder.Append(Environment.NewLine);
            // The file name gets a (non-OEM) prefix when GetHdiVersion finds nothing. The same
            // barcode writes to the same file on every run, replacing the earlier one.
            String str_csv_path = Path.Combine(App.str_log_path, (Cfunction.GetHdiVersion().Equals("") ? "(non-OEM)" : "") + App.str_Barcode + ".csv");

            if (e.Error == null && e.Result != null)
            {   //成功與否
                // The reply is lowercased before the comparison, so Y and y both take the
                // summary-only branch.
                if(strResult.ToLower()=="y")
                {   //成功了也要輸出到執行的路徑下
                    try
                    {
                        File.WriteAllText(str_csv_path, ansConvertStringBulder.ToString(), System.Text.Encoding.UTF8);
                    }
                    catch
                    {   //防止檔案被占用
                        System.Windows.Forms.MessageBox.Show("You must close the file: " + str_csv_path);
                    }
                }
                else
                {   //輸出到執行的路徑下
                    ansConvertStringBulder.Append("---------------------UWP---------------------" + Environment.NewLine);
                    // Set when either of the two named components appears in the program list. It
                    // triggers the message only after a successful write.
                    Boolean b_findRD = false;
                    List<Driver> driverlist = Cfunction.GetInstalledUWPList();
                    driverlist.Sort(delegate (Driver x, Driver y)
                    {
                        return x.DisplayName.CompareTo(y.DisplayName);
                    });
                    foreach (Driver d in driverlist)
                    {
                        ansConvertStringBulder.Append(d.DisplayName + "," + d.DisplayVersion + "," + d.InstallDate + Environment.NewLine);
                    }
                    ansConvertStringBulder.Append(Environment.NewLine + "---------------------Programs and Features---------------------" + Environment.NewLine);
                    driverlist = Cfunction.GetInstalledApplicationList();
                    driverlist.Sort(delegate (Driver x, Driver y)
                    {
                        return x.DisplayName.CompareTo(y.DisplayName);
                    });
                    foreach (Driver d in driverlist)
                    {
                        // Each row is the name, version and date separated by commas.
                        ansConvertStringBulder.Append(d.DisplayName + "," + d.DisplayVersion + "," + d.InstallDate + Environment.NewLine);
                        //我想要確認是否是RD機
                        if (d.DisplayName.Contains("PELRAVEL Center SDK") || d.DisplayName.Contains("PELRAVEL NBFoundation Service"))
                            b_findRD = true;
                    }

                    try
                    {
                        File.WriteAllText(str_csv_path, ansConvertStringBulder.ToString(), System.Text.Encoding.UTF8);
                        if (b_findRD)
                            MessageBox.Show("Please reserve this notebook for RD analysis.");
                    }
                    catch
                    {   //防止檔案被占用
                        // Shown when the write fails, for example when the CSV is open in another
                        // program; the process still exits afterwards.
                        MessageBox.Show("You must close the file: " + str_csv_path);
                    }
                }
            }

            Environment.Exit(0);
        }
    }
}
