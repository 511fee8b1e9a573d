/*
 * Asks the server for the latest Windows release, compares it with this assembly's version, and
 * downloads that release's installer into a chosen folder. The same UpdateObject feeds both the
 * check and the download. RunInstaller starts the returned path and then exits the app.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using MyMemory.API;
using MyMemory.API.Models.Installer;
using MyMemory.API.Objects.Installer;

namespace MyMemory_win.NET.scr.utils
{
    /// <summary>
    /// Проверка, загрузка и запуск обновлений программы
    /// </summary>
    public static class UpdateApp_Util
    {
        /// <summary>
        /// null - сервер недоступен, иначе есть ли более новая версия
        /// </summary>
        public static async Task<bool?> CheckUpdateAsync()
        {
            UpdateObject update = await GetLatestUpdateAsync();
            if (update == null)
            {
                return null;
            }

            // Both strings are parsed as System.Version, so 1.10.0 is newer than 1.9.3
            // numerically. A malformed string throws.
            return Version.Parse(update.Version) > Version.Parse(GetApplicationVersion());
        }

        public static async Task<UpdateObject> GetLatestUpdateAsync()
        {
            return await UpdateModel.GetLatestUpdateAsync(EnumPlatforms.Platforms.Windows, ApiClient.Token);
        }

        public static string GetApplicationVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version!.ToString(3);
        }

        /// <summary>
        /// Скачивает установщик в папку, возвращает путь или null
        /// </summary>
        public static async Task<string?> DownloadInstallerAsync(UpdateObject update, string folder)
        {
            // For version 1.4.2 this gives folder\MyMemorySetup_1.4.2.exe.
            string path = Path.Combine(folder, "MyMemorySetup_" + update.Version + ".exe");
            bool isDownloaded = await InstallerModel.DownloadInstallerAsync(update.Platform, update.Version, path);
            // A failed download yields null instead of a path to a partial or missing file.
            return isDownloaded ? path : null;
        }

        public static void RunInstaller(string path)
        {
            // Shell execute lets the operating system launch the .exe, and the app shuts down
            // right after.
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            Application.Current.Shutdown();
        }
    }
}
