/*
 * Scans the immediate subfolders of a root folder, builds a FirmwarePackage for each one and keeps
 * only those whose PackageOK is true. A root that does not exist leaves the list empty, and only
 * the start and finish lines are logged. Lookups go by the package name that FirmwarePackage
 * derives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Utilities;

namespace Firmware
{
    internal class FirmwarePackages
    {
        private List<FirmwarePackage> _firmwarePackageList = new List<FirmwarePackage>();

        public FirmwarePackages(string firmwarePackageFilePath)
        {
            FindFirmwarePackages(firmwarePackageFilePath);
        }

        public FirmwarePackage[] GetAllFirmwarePackages
        {
            // ToArray gives a new array on each call, so callers cannot change the stored list
            // through it.
            get { return _firmwarePackageList.ToArray(); }
        }

        public FirmwarePackage GetFirmwarePackage(string firmwarePackageName)
        {
            FirmwarePackage foundPackage = null;

            // The loop does not stop at a match, so when two folders yield the same name (ignoring
            // case) the later one is returned; null means nothing matched.
            foreach (FirmwarePackage firmwarePackage in GetAllFirmwarePackages)
            {
                if (firmwarePackageName.Equals(firmwarePackage.PackageName, StringComparison.OrdinalIgnoreCase))
                {
                    foundPackage = firmwarePackage;
                }
            }

            return foundPackage;
        }

        private void FindFirmwarePackages(string firmwarePackageFilePath)
        {
            Logger.AddLine(LanguageHelper.GetString("FirmwareFindingPackages"), firmwarePackageFilePath);

            if (Directory.Exists(firmwarePackageFilePath))
            {
                String[] directories = Directory.GetDirectories(firmwarePackageFilePath, "*", SearchOption.TopDirectoryOnly);

                foreach (string dir in directories)
                {
                    FirmwarePackage firmwarePackage = new FirmwarePackage(dir);
                    
                    if (firmwarePackage.PackageOK)
                    {
                        _firmwarePackageList.Add(firmwarePackage);
                    }
                }
            }

            Logger.AddLine(LanguageHelper.GetString("FirmwareFindingPackagesCompleted"));
        }
    }
}
