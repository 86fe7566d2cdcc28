/*
 * Starts the utility on construction. When a connection is reported, it sets TLS 1.2 for outgoing
 * HTTPS and starts the barcode upload; otherwise it exits at once. Its static fields hold the
 * barcode, the log folder and two registry paths that CWebClient reads.
 */
using System;
using System.Windows;
using ValidateRegister.Properties;

namespace ValidateRegister
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        public static String str_Barcode = "9S7158422242ZM3000227";
        public static String str_log_path = System.Windows.Forms.Application.StartupPath;
        public static String str_NBFoundation_registry = "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL NBFoundation Service";
        public static String str_OnePELRAVEL = "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\One Dragon Center\\NB";

        public App()
        {
            if (Cfunction.IsConnectedToInternet())
            {
                //解決SSL/TSL問題
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                // The upload runs asynchronously, and the process ends in its completion handler
                // rather than here.
                CWebClient.CheckServerHasRecord();
            }
            else
            {
                MessageBox.Show("Internet connection could not be found.");
                Environment.Exit(0);
            }
        }
    }
}
