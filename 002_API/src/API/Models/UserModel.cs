/*
 * Calls the account endpoints for registration, email verification, password reset, login and user
 * lookup. Request bodies are anonymous objects serialized by Newtonsoft, so their property names
 * become the JSON keys. Login returns the token that the lookup methods then place as a bearer
 * header on the shared client; registration and the code flows send no token. Lookups map through
 * the private _user struct into UserObject, and failures become false, null or an error code,
 * except in login, which rethrows after logging.
 */
using MyMemory.API.Objects;
using Newtonsoft.Json;
using System.Text;

namespace MyMemory.API.Models;

/// <summary>
///  Класс для работы с User API
///  Авторизация, регистрация, получение данных
/// </summary>
public static class UserModel
{
    /// <summary>
    ///  Регистрация пользователя
    /// </summary>
    /// <param name="name"></param>
    /// <param name="email"></param>
    /// <param name="number_phone"></param>
    /// <param name="password"></param>
    /// <returns></returns>
    public static async Task<ErrorCodeUI> RegisterUserAsync(string name, string email, string number_phone,
        string password)
    {
        // number_phone keeps its snake_case name because the anonymous property name becomes the
        // JSON key.
        var content = new StringContent(
            JsonConvert.SerializeObject(new { name, email, number_phone, password }),
            Encoding.UTF8, "application/json");

        try
        {
            var response = await ApiClient.Client.PostAsync("register", content);
            response.EnsureSuccessStatusCode();

            var responseBody = await response.Content.ReadAsStringAsync();
            // On success the body and the text of the response headers are joined with a
            // semicolon, as body;headers, and passed to addData of code_0.
            return ErrorCodeUI.code_0.addData($"{responseBody};{response.Headers}");
        }
        catch (HttpRequestException e)
        {
            // Only HTTP failures become code_error_try carrying the message; other exceptions
            // reach the caller.
            return ErrorCodeUI.code_error_try.addData(e.Message);
        }
    }

    /// <summary>
    ///  Отправка кода подтверждения на почту
    /// </summary>
    /// <param name="email"></param>
    /// <returns></returns>
    public static async Task<bool> SendVerificationCodeAsync(string email)
    {
        // Posts the email to verify-email; the result is true only when the status is a success.
        var content = new StringContent(JsonConvert.SerializeObject(new { email }), Encoding.UTF8,
            "application/json");

        try
        {
            var response = await ApiClient.Client.PostAsync("verify-email", content);
            response.EnsureSuccessStatusCode();
            return true;
        }
        catch (HttpRequestException e)
        {
            Console.WriteLine("Error: " + e.Message);
            return false;
        }
    }

    /// <summary>
    ///  Верификация пользователя
    /// </summary>
    /// <param name="email"></param>
    /// <param name="code"></param>
    /// <returns></returns>
    public static async Task<bool> VerifyCodeAsync(string email, string code)
    {
        var content = new StringContent(JsonConvert.SerializeObject(new { email, code }),
            Encoding.UTF8, "application/json");

        try
        {
            // Any non-success status, such as for a wrong code, turns into false through
            // EnsureSuccessStatusCode.
            var response = await ApiClient.Client.PostAsync("verify-code", content);
            response.EnsureSuccessStatusCode();
            return true;
        }
        catch (HttpRequestException e)
        {
            Console.WriteLine("Error: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Отправка кода для сброса пароля
    /// </summary>
    /// <param name="email"></param>
    /// <returns></returns>
    public static async Task<bool> SendPasswordResetCodeAsync(string email)
    {
        var content = new StringContent(JsonConvert.SerializeObject(new { email }), Encoding.UTF8,
            "application/json");

        try
        {
            // Same pattern as the verification request: the email is posted to forgot-password and
            // the outcome is reduced to true or false.
            var response = await ApiClient.Client.PostAsync("forgot-password", content);
            response.EnsureSuccessStatusCode();
            return true;
        }
        catch (HttpRequestException e)
        {
            Console.WriteLine("Error: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Сброс пароля
    /// </summary>
    /// <param name="email"></param>
    /// <param name="newPassword"></param>
    /// <param name="code"></param>
    /// <returns></returns>
    public static async Task<bool> ResetPasswordAsync(string email, string code, string newPassword)
    {
        // newPassword is sent under the key password, alongside email and code.
        var content =
            new StringContent(JsonConvert.SerializeObject(new { email, code, password = newPassword }),
                Encoding.UTF8, "application/json");

        try
        {
            var response = await ApiClient.Client.PostAsync("reset-password", content);
            response.EnsureSuccessStatusCode();
            return true;
        }
        catch (HttpRequestException e)
        {
            Console.WriteLine("Error: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Unlike the other methods, failures are logged and then rethrown, so callers must catch; on
    /// success the result is the token field of the JSON body as text.
    /// </summary>
    public static async Task<string> LoginUserAsync(string email, string password)
    {
        var content = new StringContent(JsonConvert.SerializeObject(new { email, password }), Encoding.UTF8, "application/json");

        try
        {
            var response = await ApiClient.Client.PostAsync("login", content);
            response.EnsureSuccessStatusCode();

            var responseBody = await response.Content.ReadAsStringAsync();
            var responseObject = JsonConvert.DeserializeObject<dynamic>(responseBody);

            // A body without token makes this member access null, and ToString on it throws, which
            // the catch logs and rethrows.
            return responseObject.token.ToString();
        }
        catch (Exception e)
        {
            Console.WriteLine("Error: " + e.Message);
            throw e;
        }
    }

    public static async Task<UserObject> GetUserByIdAsync(int userId, string token)
    {
        ApiClient.Client.DefaultRequestHeaders.Authorization =
            new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

        try
        {
            // userId goes into the path, so 42 requests user/42.
            var response = await ApiClient.Client.GetAsync($"user/{userId}");
            response.EnsureSuccessStatusCode();

            var responseBody = await response.Content.ReadAsStringAsync();
            var user = JsonConvert.DeserializeObject<_user>(responseBody);

            return user.ToUserObject();
        }
        catch (HttpRequestException e)
        {
            Console.WriteLine("Error: " + e.Message);
            // Null means an HTTP error; JSON errors are not caught and reach the caller.
            return null!;
        }
    }

    public static async Task<UserObject> GetUserByEmailAsync(string email, string token)
    {
        ApiClient.Client.DefaultRequestHeaders.Authorization =
            new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

        try
        {
            // email is inserted into the path as given, with no escaping done here.
            var response = await ApiClient.Client.GetAsync($"user/email/{email}");
            response.EnsureSuccessStatusCode();

            var responseBody = await response.Content.ReadAsStringAsync();
            var user = JsonConvert.DeserializeObject<_user>(responseBody);

            return user.ToUserObject();
        }
        catch (HttpRequestException e)
        {
            Console.WriteLine("Error: " + e.Message);
            return null!;
        }
    }

    /// <summary>
    /// Mirrors the account JSON; unlike the update and tariff records, the registration date
    /// arrives as a date value that Newtonsoft parses into DateTime directly rather than as
    /// milliseconds.
    /// </summary>
    private struct _user
    {
        public int account_id { get; set; }
        public string account_name { get; set; }
        public string account_email { get; set; }
        public string account_number_phone { get; set; }
        public DateTime account_date_registration { get; set; }
        public bool account_is_blocked { get; set; }

        /// <summary>
        /// Copies all six fields one to one into UserObject.
        /// </summary>
        public UserObject ToUserObject()
        {
            return new UserObject
            {
                Name = account_name,
                Email = account_email,
                Id = account_id,
                NumberPhone = account_number_phone,
                IsBlocked = account_is_blocked,
                RegistrationDate = account_date_registration
            };
        }
    }
}
