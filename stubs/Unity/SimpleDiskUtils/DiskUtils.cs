// Stand-in for SimpleDiskUtils (Asset Store plugin): the real free space of the disk holding the app's data.
using System;
using System.IO;
using UnityEngine;

namespace SimpleDiskUtils
{
    public class DiskUtils
    {
        /// <summary>Free megabytes of the drive whose root is the longest prefix of Application.persistentDataPath.</summary>
        public static int CheckAvailableSpace(bool isExternalStorage = true)
        {
            string path = Path.GetFullPath(Application.persistentDataPath);
            DriveInfo best = null;
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                string root = d.RootDirectory.FullName;
                if (path.StartsWith(root, StringComparison.OrdinalIgnoreCase) && (best == null || root.Length > best.RootDirectory.FullName.Length)) best = d;
            }
            if (best == null) best = new DriveInfo(Path.GetPathRoot(path));
            return (int)(best.AvailableFreeSpace >> 20);
        }
    }
}
