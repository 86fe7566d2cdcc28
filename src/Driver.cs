/*
 * Holds one inventory row: the fields read from an uninstall key or a store package, of which only
 * name, version and date reach the log.
 */
namespace ValidateRegister
{
    public class Driver
    {
        public string DisplayName { get; set; }
        public string DisplayVersion { get; set; }
        public string InstallDate { get; set; }
        public string Publisher { get; set; }
        public string ReleaseType { get; set; }
        public string ParentDisplayName { get; set; }
        public int? SystemComponent { get; set; }
        public string UninstallString { get; set; }
    }
}
