// Stand-in for the MyMemory server's mail service (no mail can be sent here):
// it prints one line a message and keeps the last code sent to each address for in-process tests.
using System.Collections.Concurrent;

namespace MyMemory.Server;

public static class Mail_Stub
{
    private static readonly ConcurrentDictionary<string, string> _lastCodes = new();

    public static void SendCode(string email, string code)
    {
        Console.WriteLine($"mail to {email}: code {code}");
        _lastCodes[email] = code;
    }

    public static string? LastCode(string email) => _lastCodes.TryGetValue(email, out string? code) ? code : null;
}
