/*
 * Fetches release updates from the API, either the latest for one platform or the full list, and
 * maps the snake_case JSON through the private _update struct into UpdateObject values. Each call
 * first puts the caller's bearer token on the shared client, and any failure is logged and turned
 * into a null result rather than an exception.
 */
using Newtonsoft.Json;
using MyMemory.API.Objects.Installer;

namespace MyMemory.API.Models.Installer;

public static class UpdateModel
{
    /// <summary>
    /// Uses the enum member name as the path segment, so Platforms.macOS requests
    /// updates/latest/macOS.
    /// </summary>
    public static async Task<UpdateObject> GetLatestUpdateAsync(EnumPlatforms.Platforms platform, string token)
    {
        return await GetLatestUpdateAsync(platform.ToString(), token);
    }

    public static async Task<UpdateObject> GetLatestUpdateAsync(string platform, string token)
    {
        // The header stays on ApiClient.Client after this call, so later requests through that
        // client carry it too.
        ApiClient.Client.DefaultRequestHeaders.Authorization =
            new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

        try
        {
            var response = await ApiClient.Client.GetAsync($"updates/latest/{platform}");
            response.EnsureSuccessStatusCode();

            var responseBody = await response.Content.ReadAsStringAsync();
            var update = JsonConvert.DeserializeObject<_update>(responseBody);

            return update.ToUpdateObject();
        }
        catch (Exception e)
        {
            Console.WriteLine("Error getting latest update: " + e.Message);
            return null!;
        }
    }

    public static async Task<List<UpdateObject>> GetAllUpdatesAsync(string token)
    {
        ApiClient.Client.DefaultRequestHeaders.Authorization =
            new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

        try
        {
            var response = await ApiClient.Client.GetAsync("updates");
            response.EnsureSuccessStatusCode();

            var responseBody = await response.Content.ReadAsStringAsync();
            var updates = JsonConvert.DeserializeObject<List<_update>>(responseBody);

            var updateObjects = new List<UpdateObject>();
            // A body of JSON null leaves updates null; the resulting exception is caught below, so
            // the method returns null rather than an empty list.
            foreach (var update in updates!)
                updateObjects.Add(update.ToUpdateObject());

            return updateObjects;
        }
        catch (Exception e)
        {
            Console.WriteLine("Error getting all updates: " + e.Message);
            return null!;
        }
    }

    /// <summary>
    /// Field names mirror the API's update JSON; release_date holds Unix time in milliseconds.
    /// </summary>
    private struct _update
    {
        public int update_id { get; set; }
        public string platform { get; set; }
        public string version { get; set; }
        public long release_date { get; set; }
        public bool is_critical { get; set; }
        public string description { get; set; }

        public UpdateObject ToUpdateObject()
        {
            var updateObject = new UpdateObject
            {
                Id = update_id,
                Platform = platform,
                Version = version
            };

            // Milliseconds since the epoch become local time, then go through the default string
            // form, which keeps whole seconds only: 90,500 ms yields 90 seconds past the epoch
            // with the half second dropped.
            var releaseDateTime = DateTimeOffset.FromUnixTimeMilliseconds(release_date);
            releaseDateTime = releaseDateTime.ToLocalTime();
            updateObject.ReleaseDate = DateTime.Parse(releaseDateTime.ToString());

            updateObject.IsCritical = is_critical;
            updateObject.Description = description;

            return updateObject;
        }
    }
}
