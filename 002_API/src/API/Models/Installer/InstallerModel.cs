/*
 * Streams an installer for a platform and version from the download endpoint into a local file;
 * true means the whole body was copied, false follows a logged error.
 */
using Newtonsoft.Json;

namespace MyMemory.API.Models.Installer;

public static class InstallerModel
{
    public static async Task<bool> DownloadInstallerAsync(string platform, string version, string saveTo)
    {
        try
        {
            using var response = await ApiClient.Client.GetAsync($"download/{platform}/{version}");
            response.EnsureSuccessStatusCode();

            // File.Create replaces any existing file at saveTo, so a copy that fails midway leaves
            // a partial file behind.
            using (var fileStream = File.Create(saveTo))
            {
                using var stream = await response.Content.ReadAsStreamAsync();
                await stream.CopyToAsync(fileStream);
            }

            return true;
        }
        catch (HttpRequestException e)
        {
            Console.WriteLine("HTTP Error: " + e.Message);
            return false;
        }
        catch (Exception e)
        {
            Console.WriteLine("Error: " + e.Message);
            return false;
        }
    }
}
