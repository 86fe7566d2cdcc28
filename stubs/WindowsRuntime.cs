/*
 * Stand-in for the Windows Runtime package types that Cfunction.GetInstalledUWPList uses, compiled
 * only where the OS is not Windows (on Windows the build takes Microsoft.Windows.SDK.Contracts).
 * The package store is part of the Windows host, so on a machine without it no packages are found.
 */
using System;
using System.Collections.Generic;

namespace Windows.ApplicationModel
{
    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }

    public class PackageId
    {
        public string Name { get; }
        public PackageVersion Version { get; }
    }

    public class Package
    {
        public PackageId Id { get; }
        public DateTimeOffset InstalledDate { get; }
    }
}

namespace Windows.Management.Deployment
{
    public class PackageManager
    {
        /// <summary>
        /// Without the Windows package store there is nothing registered to any user.
        /// </summary>
        public IEnumerable<Windows.ApplicationModel.Package> FindPackagesForUser(string userSecurityId)
        {
            return new List<Windows.ApplicationModel.Package>();
        }
    }
}
