/*
 * Shows the server-communication error text in a modal window, blocking until it is closed, then
 * returns an already completed task.
 */
using System.Threading.Tasks;
using System.Windows;
using MyMemory_win.scr.windows;

namespace MyMemory_win.NET.scr.utils
{
    /// <summary>
    /// Сообщение об ошибке связи с сервером
    /// </summary>
    public static class ErrorConnectMessage
    {
        public static Task ShowErrorConnectMessage()
        {
            new MessageWindow(Application.Current.TryFindResource("m_server_communication_error") as string).ShowDialog();
            return Task.CompletedTask;
        }
    }
}
