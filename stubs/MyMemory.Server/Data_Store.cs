// Stand-in for the MyMemory REST server: its in-memory data, seeds and access rules (see Server_App).
using System.Security.Cryptography;

namespace MyMemory.Server;

public class User
{
    public int account_id { get; set; }
    public string account_name { get; set; } = "";
    public string account_email { get; set; } = "";
    public string account_number_phone { get; set; } = "";
    public DateTime account_date_registration { get; set; }
    public bool account_is_blocked { get; set; }
    public string Password = "";
    public int TariffId;
}

public class Note
{
    public int note_id { get; set; }
    public int note_type { get; set; }
    public int note_account { get; set; }
    public string note_name { get; set; } = "";
    public string note_data { get; set; } = "";
    public long note_date_create { get; set; }
    public long note_date_edit { get; set; }
    public List<int> FileIds = new();
}

public class FileEntry
{
    public int file_id { get; set; }
    public int file_account { get; set; }
    public string file_name { get; set; } = "";
    public string file_data { get; set; } = "";
    public long file_date_create { get; set; }
    public long file_date_edit { get; set; }
}

public record NoteType(int note_type_id, string note_type_name, string note_type_description, string note_type_tehname);

public record Tariff(int tariff_id, string tariff_name, string tariff_description, float tariff_cost, bool tariff_default,
    int maximum_file_size, int maximum_count_files, int maximum_count_notes);

public record Release(int update_id, string platform, string version, long release_date, bool is_critical, string description);

public class Data_Store
{
    public readonly List<User> Users = new();
    public readonly List<Note> Notes = new();
    public readonly List<FileEntry> Files = new();
    public readonly Dictionary<string, int> Tokens = new();
    public readonly Dictionary<string, string> Codes = new();
    public int LastUserId, LastNoteId, LastFileId;

    public readonly List<NoteType> NoteTypes = new()
    {
        new(1, "Dictionary", "Terms with their meanings", "dictionary"),
        new(2, "Contacts", "People with their phones and e-mails", "contact"),
    };

    // Billing stand-in: nothing is ever paid, every account stays on the free default tariff.
    public readonly List<Tariff> Tariffs = new()
    {
        new(1, "Free", "The default tariff", 0, true, 5, 10, 10),
        new(2, "Pro", "More notes and larger files", 199, false, 100, 1000, 1000),
    };

    public readonly List<Release> Releases = new()
    {
        new(1, "Windows", "1.0.0", 1735689600000, false, "First release"),
        new(2, "Windows", "1.1.0", 1764547200000, false, "Tariffs page and fixes"),
        new(3, "Linux", "1.0.0", 1735689600000, false, "First release"),
        new(4, "Android", "1.0.0", 1735689600000, false, "First release"),
    };

    public static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    public static string NewCode() => RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");

    public static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24));

    public int? TokenUser(HttpRequest request)
    {
        string header = request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ") && Tokens.TryGetValue(header[7..], out int userId) ? userId : null;
    }

    // 401 without a valid token, 403 when the user id is not the token's user
    public IResult? Deny(HttpRequest request, int userId)
    {
        int? tokenUser = TokenUser(request);
        if (tokenUser == null) return Results.Unauthorized();
        return tokenUser == userId ? null : Results.StatusCode(403);
    }

    public IResult? OwnNote(HttpRequest request, int noteId, int userId, out Note note)
    {
        note = Notes.Find(n => n.note_id == noteId)!;
        if (Deny(request, userId) is IResult denied) return denied;
        if (note == null) return Results.NotFound();
        return note.note_account == userId ? null : Results.StatusCode(403);
    }

    public IResult? OwnFile(HttpRequest request, int fileId, int userId, out FileEntry file)
    {
        file = Files.Find(f => f.file_id == fileId)!;
        if (Deny(request, userId) is IResult denied) return denied;
        if (file == null) return Results.NotFound();
        return file.file_account == userId ? null : Results.StatusCode(403);
    }

    public Tariff TariffOf(int userId) => Tariffs.Find(t => t.tariff_id == Users.Find(u => u.account_id == userId)!.TariffId)!;

    // create_note and upload_file: what the user has plus count against the tariff's maximum; null for another action
    public bool? Allowed(int userId, string? action, int count)
    {
        Tariff tariff = TariffOf(userId);
        return action switch
        {
            "create_note" => Notes.Count(n => n.note_account == userId) + count <= tariff.maximum_count_notes,
            "upload_file" => Files.Count(f => f.file_account == userId) + count <= tariff.maximum_count_files,
            _ => null
        };
    }
}
