/*
 * Reports free disk space either as a percentage of a named drive or as gigabytes for the drive
 * that holds a given path. Every failure is caught and turned into -1 values, including a drive
 * that is not ready, so callers test for a negative result instead of handling exceptions.
 */
using System;
using System.IO;

namespace TORVIFEN.Utils
{
    public static class DiskSpaceHelper
    {
        public static double GetFreeSpacePercentage(string driveName)
        {
            try
            {
                var driveInfo = new DriveInfo(driveName);
                if (driveInfo.IsReady)
                {
                    var totalSizeBytes = driveInfo.TotalSize;
                   
                    // Uses the space available to the current user, so 50 GB available on a 200 GB
                    // drive gives 25.0.
                    double percentage = (double)driveInfo.AvailableFreeSpace / totalSizeBytes * 100;
                    return percentage; 
                }
                else
                {
                    // Thrown only to reach the catch below, which maps it to -1 like any other
                    // error.
                    throw new DriveNotFoundException($"Диск {driveName} не готов или не существует.");
                }
            }
            catch (Exception ex)
            {
                return -1;
            }
        }
        public static (double FreeSpaceGb, double TotalSpaceGb) GetDiskSpaceInfo(string filePath)
        {
            try
            {
                string rootPath = Path.GetPathRoot(filePath);
                if (string.IsNullOrEmpty(rootPath))
                {
                    throw new ArgumentException("Некорректный путь к файлу.");
                }

                DriveInfo driveInfo = new DriveInfo(rootPath);

                if (driveInfo.IsReady)
                {
                    // Divides by 1024³ bytes, so a 512 GiB drive reports 512.0; the int product
                    // 1073741824 still fits in Int32.
                    double availableGb = (double)driveInfo.AvailableFreeSpace / (1024 * 1024 * 1024);
                    double totalGb = (double)driveInfo.TotalSize / (1024 * 1024 * 1024);

                    return (availableGb, totalGb);
                }
                else
                {
                    throw new DriveNotFoundException($"Диск {rootPath} не готов или не существует.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Ошибка при получении информации о диске: " + ex.Message);
                return (-1, -1); 
            }
        }

        public static int GetFreePercent()
        {
            // Measures the drive that holds the system directory; on Linux, where it is empty, the
            // root drive.
            var d = GetFreeSpacePercentage(Path.GetPathRoot(Environment.SystemDirectory.Length > 0 ? Environment.SystemDirectory : "/"));
            // Truncates rather than rounds, so 37.9 gives 37; any failure comes back as -1.
            if (d >= 0)
            {
                return (int)d;
            }
            else return -1;
        }
    }
}
