/*
 * Points ApiClient at the server, signs in with the e-mail and password from the first two
 * arguments, and stores the token and user. Any failure, including missing arguments, shows an
 * error and exits.
 */
using System;
using System.Windows;
using MyMemory.API;
using MyMemory.API.Models;
using MyMemory_win.scr.windows;

namespace MyMemory_win.NET
{
    /// <summary>
    /// Запуск: адрес сервера, вход по e-mail и паролю из аргументов, главное окно
    /// </summary>
    public partial class App : Application
    {
        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            // When the environment variable is set, it overrides the built-in server address.
            ApiClient.Client.BaseAddress = new Uri(Environment.GetEnvironmentVariable("MYMEMORY_SERVER_URL") ?? ApiClient.ServerURL);

            try
            {
                ApiClient.Token = await UserModel.LoginUserAsync(e.Args[0], e.Args[1]);
                // A null user is turned into an exception, so it fails the same way as a bad
                // login.
                ApiClient.ThisUser = await UserModel.GetUserByEmailAsync(e.Args[0], ApiClient.Token) ?? throw new Exception();
            }
            catch
            {
                new MessageWindow(TryFindResource("m_server_communication_error") as string).ShowDialog();
                Shutdown();
                return;
            }

            new MainWindow().Show();
        }
    }
}
