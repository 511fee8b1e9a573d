using Microsoft.AspNetCore.Builder;
using MyMemory.API;
using MyMemory.API.Models;
using MyMemory.API.Objects;
using MyMemory.Server;

namespace MyMemory.API.Tests;

// The server stand-in, started once in-process on a free loopback port; ApiClient is static, so one collection.
public class Server_Fixture : IDisposable
{
    /// <summary>
    /// Port 0 lets the OS pick a free port; the address it binds is read from Urls after start.
    /// </summary>
    private readonly WebApplication _app = Server_App.Build(["--urls", "http://127.0.0.1:0"]);

    public Server_Fixture()
    {
        _app.StartAsync().GetAwaiter().GetResult();
        // Client routes are relative; the trailing slash keeps /api/ when they are combined with
        // this address.
        ApiClient.Client.BaseAddress = new Uri(_app.Urls.First() + "/api/");
    }

    public void Dispose() => _app.StopAsync().GetAwaiter().GetResult();

    /// <summary>
    /// Each call gives a fresh address, since registering a taken e-mail fails.
    /// </summary>
    public static string NewEmail() => $"user{Guid.NewGuid():N}@example.com";

    // A new account, logged in as the program's start does
    public static async Task<UserObject> LoginNewUser()
    {
        string email = NewEmail();
        await UserModel.RegisterUserAsync("Test user", email, "+10000000000", "secret1");
        ApiClient.Token = await UserModel.LoginUserAsync(email, "secret1");
        ApiClient.ThisUser = await UserModel.GetUserByEmailAsync(email, ApiClient.Token);
        return ApiClient.ThisUser;
    }
}

[CollectionDefinition("server", DisableParallelization = true)]
public class Server_Collection : ICollectionFixture<Server_Fixture>
{
}
