/*
 * Static state shared by every API call: one reused HttpClient, the signed-in user, the server
 * path and the bearer token.
 */
using MyMemory.API.Objects;

namespace MyMemory.API
{
    public static class ApiClient
    {
        public static HttpClient Client { get; } = new HttpClient();
        public static UserObject ThisUser;
        public static string ServerURL = "http://203.0.113.10:3001/api/";
        public static string Token;
    }
}
