/*
 * Wraps the tariff endpoints: listing tariffs, fetching one by id or by user, asking whether a
 * user may still create a note or upload files, checking whether the tariff is active, and reading
 * its end date. Authorized calls put the caller's token on the shared client's default headers
 * first. Newtonsoft JSON is mapped through the private _tariff struct into TariffObject, while the
 * end date is read with System.Text.Json. Every method except GetTariffFinishDateAsync catches
 * only HttpRequestException, answering false or null, so parsing errors reach the caller.
 */
using System.Net.Http.Json;
using System.Text;
using MyMemory.API.Objects;
using Newtonsoft.Json;

namespace MyMemory.API.Models;

/// <summary>
///  Класс для работы с Tariff API
///  Проверка, получение данных из API
/// </summary>
public static class TariffModel
{
    /// <summary>
    /// Member names match the action strings sent in the request body.
    /// </summary>
    public enum Action
    {
        create_note,
        upload_file
    }

    public static async Task<bool> CheckActionAllowedAsync(int userId, Action action, string token,
        int countFiles = 1)
    {
        // Each named member maps to its identical name; the default arm, reached only by a cast
        // value outside the enum, sends that value's ToString, which is its number.
        var actionStr = action switch
        {
            Action.create_note => "create_note",
            Action.upload_file => "upload_file",
            _ => action.ToString()
        };

        return await CheckActionAllowedAsync(userId, actionStr, token, countFiles);
    }

    /// <summary>
    /// countFiles is sent as count; with upload_file and 3 files the body is
    /// {"action":"upload_file","count":3}.
    /// </summary>
    private static async Task<bool> CheckActionAllowedAsync(int userId, string action, string token, int countFiles = 1)
    {
        ApiClient.Client.DefaultRequestHeaders.Authorization =
            new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

        var requestBody = new { action, count = countFiles };
        var content = new StringContent(JsonConvert.SerializeObject(requestBody), Encoding.UTF8,
            "application/json");

        try
        {
            var response = await ApiClient.Client.PostAsync($"tariffs/check-action/{userId}", content);
            response.EnsureSuccessStatusCode();

            var responseBody = await response.Content.ReadAsStringAsync();
            var responseObject = JsonConvert.DeserializeObject<dynamic>(responseBody);

            // The dynamic allowed field is converted to bool on return; a body lacking it throws
            // an exception that the HttpRequestException catch does not handle.
            return responseObject.allowed;
        }
        catch (HttpRequestException e)
        {
            Console.WriteLine("Error: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Получение всех тарифов
    /// </summary>
    /// <returns></returns>
    public static async Task<List<TariffObject>> GetAllTariffsAsync()
    {
        try
        {
            // No token is set here, so the request carries whatever Authorization header the
            // shared client last received.
            var response = await ApiClient.Client.GetAsync("tariffs");
            response.EnsureSuccessStatusCode();

            var responseBody = await response.Content.ReadAsStringAsync();
            var tariffs = JsonConvert.DeserializeObject<List<_tariff>>(responseBody);

            var tariffsObjects = new List<TariffObject>();
            // A JSON null body makes tariffs null and the NullReferenceException escapes, since
            // only HttpRequestException is caught.
            foreach (var tariff in tariffs!)
                tariffsObjects.Add(tariff.ToTariffObject());

            return tariffsObjects;
        }
        catch (HttpRequestException e)
        {
            Console.WriteLine("Error: " + e.Message);
            // Null signals an HTTP failure or a non-success status; callers must check before use.
            return null!;
        }
    }

    /// <summary>
    /// Получение тарифа по ID
    /// </summary>
    /// <param name="tariffId"></param>
    /// <returns></returns>
    public static async Task<TariffObject> GetTariffByIdAsync(int tariffId)
    {
        try
        {
            var response = await ApiClient.Client.GetAsync($"tariffs/{tariffId}");
            response.EnsureSuccessStatusCode();

            var responseBody = await response.Content.ReadAsStringAsync();
            var tariff = JsonConvert.DeserializeObject<_tariff>(responseBody);

            return tariff.ToTariffObject();
        }
        catch (HttpRequestException e)
        {
            Console.WriteLine("Error: " + e.Message);
            return null!;
        }
    }

    public static async Task<TariffObject> GetTariffByUserIdAsync(int userId, string token)
    {
        ApiClient.Client.DefaultRequestHeaders.Authorization =
            new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

        try
        {
            // Looks up the tariff assigned to userId; mapping is the same as in
            // GetTariffByIdAsync.
            var response = await ApiClient.Client.GetAsync($"tariffs/user/{userId}");
            response.EnsureSuccessStatusCode();

            var responseBody = await response.Content.ReadAsStringAsync();
            var tariff = JsonConvert.DeserializeObject<_tariff>(responseBody);

            return tariff.ToTariffObject();
        }
        catch (HttpRequestException e)
        {
            Console.WriteLine("Error: " + e.Message);
            return null!;
        }
    }

    /// <summary>
    ///  Проверка активности тарифа
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="token"></param>
    public static async Task<bool> CheckActiveTariffAsync(int userId, string token)
    {
        ApiClient.Client.DefaultRequestHeaders.Authorization =
            new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

        try
        {
            var response = await ApiClient.Client.GetAsync($"tariffs/check-active/{userId}");
            response.EnsureSuccessStatusCode();

            var responseBody = await response.Content.ReadAsStringAsync();
            var responseObject = JsonConvert.DeserializeObject<dynamic>(responseBody);

            // isActive is read dynamically and converted to bool, as allowed is in the action
            // check.
            return responseObject.isActive;
        }
        catch (HttpRequestException e)
        {
            Console.WriteLine("Error: " + e.Message);
            return false;
        }
    }

    public static async Task<DateTime?> GetTariffFinishDateAsync(string token)
    {
        ApiClient.Client.DefaultRequestHeaders.Authorization =
            new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

        try
        {
            // No user id is sent; the request carries only the bearer token.
            var response = await ApiClient.Client.GetAsync("tariff/finish-date");
            response.EnsureSuccessStatusCode();

            // System.Text.Json fills TariffFinishDateResponse by matching date_finished to the
            // JSON property name; a JSON null body gives null and so a null result.
            var responseObject = await response.Content.ReadFromJsonAsync<TariffFinishDateResponse>();

            return responseObject?.GetDateFinished();
        }
        catch (HttpRequestException e)
        {
            Console.WriteLine("HTTP Error: " + e.Message);
            return null;
        }
        catch (Exception e)
        {
            Console.WriteLine("Error: " + e.Message);
            return null;
        }
    }

    private class TariffFinishDateResponse
    {
        public long date_finished { get; set; }

        public DateTime? GetDateFinished()
        {
            try
            {
                // Zero or negative means no end date; a value beyond DateTimeOffset's range throws
                // ArgumentOutOfRangeException, caught below as null. For example, 86,400,000
                // becomes one day after the epoch in local time.
                return date_finished > 0
                    ? DateTimeOffset.FromUnixTimeMilliseconds(date_finished).LocalDateTime
                    : null;
            }
            catch
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Public fields named after the API's JSON keys; Newtonsoft fills fields as well as
    /// properties.
    /// </summary>
    private struct _tariff
    {
        public int tariff_id;
        public string tariff_name;
        public string tariff_description;
        public float tariff_cost;
        public bool tariff_default;
        public int maximum_file_size;
        public int maximum_count_files;
        public int maximum_count_notes;

        public TariffObject ToTariffObject()
        {
            return new TariffObject
            {
                Id = tariff_id,
                Name = tariff_name,
                Description = tariff_description,
                Cost = tariff_cost,
                MaxFileSize = maximum_file_size,
                MaxFileCount = maximum_count_files,
                MaxNotesCount = maximum_count_notes
            };
        }
    }
}
