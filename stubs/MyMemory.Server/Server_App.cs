// Stand-in for the MyMemory REST server, which can't be had: an in-memory ASP.NET Core minimal API serving
// under /api/ the routes, bodies and JSON field names that the 002_API client sends and reads.
// Start: dotnet run --project stubs/MyMemory.Server -- --urls http://127.0.0.1:3001 (loopback only).
// Mail goes to Mail_Stub; billing answers unpaid: every account stays on the free default tariff.
namespace MyMemory.Server;

public record AccountBody(string? name, string? email, string? number_phone, string? password, string? code);
public record NoteBody(int type_id, int user_id, string? note_name, string? note_data, List<int>? file_ids);
public record FileBody(int account_id, int user_id, string? file_name, string? file_data, List<int>? file_ids);
public record ActionBody(string? action, int count);

public static class Server_App
{
    public static WebApplication Build(string[] args)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        WebApplication app = builder.Build();
        Data_Store db = new();
        SemaphoreSlim gate = new(1);
        app.Use(async (context, next) => { await gate.WaitAsync(); try { await next(); } finally { gate.Release(); } });
        RouteGroupBuilder api = app.MapGroup("/api");

        // Аккаунты
        api.MapPost("/register", (AccountBody b) =>
        {
            if (string.IsNullOrEmpty(b.email) || string.IsNullOrEmpty(b.password)) return Results.BadRequest();
            if (db.Users.Any(u => u.account_email == b.email)) return Results.Conflict();
            User user = new()
            {
                account_id = ++db.LastUserId, account_name = b.name ?? "", account_email = b.email,
                account_number_phone = b.number_phone ?? "", account_date_registration = DateTime.Now,
                Password = b.password, TariffId = db.Tariffs.First(t => t.tariff_default).tariff_id
            };
            db.Users.Add(user);
            return Results.Ok(user);
        });
        IResult SendCode(AccountBody b)
        {
            if (!db.Users.Any(u => u.account_email == b.email)) return Results.NotFound();
            db.Codes[b.email!] = Data_Store.NewCode();
            Mail_Stub.SendCode(b.email!, db.Codes[b.email!]);
            return Results.Ok();
        }
        bool IsCode(AccountBody b) => b.email != null && db.Codes.TryGetValue(b.email, out string? code) && code == b.code;
        api.MapPost("/verify-email", SendCode);
        api.MapPost("/forgot-password", SendCode);
        api.MapPost("/verify-code", (AccountBody b) => IsCode(b) ? Results.Ok() : Results.BadRequest());
        api.MapPost("/reset-password", (AccountBody b) =>
        {
            if (!IsCode(b) || string.IsNullOrEmpty(b.password)) return Results.BadRequest();
            db.Users.First(u => u.account_email == b.email).Password = b.password;
            db.Codes.Remove(b.email!);
            return Results.Ok();
        });
        api.MapPost("/login", (AccountBody b) =>
        {
            User? user = db.Users.Find(u => u.account_email == b.email && u.Password == b.password);
            if (user == null) return Results.Unauthorized();
            string token = Data_Store.NewToken();
            db.Tokens[token] = user.account_id;
            return Results.Ok(new { token });
        });
        api.MapGet("/user/{id:int}", (HttpRequest req, int id) =>
            db.Deny(req, id) ?? (db.Users.Find(u => u.account_id == id) is User user ? Results.Ok(user) : Results.NotFound()));
        api.MapGet("/user/email/{email}", (HttpRequest req, string email) =>
        {
            if (db.TokenUser(req) == null) return Results.Unauthorized();
            User? user = db.Users.Find(u => u.account_email == email);
            if (user == null) return Results.NotFound();
            return db.Deny(req, user.account_id) ?? Results.Ok(user);
        });

        // Заметки
        api.MapPost("/notes", (HttpRequest req, NoteBody b) =>
        {
            if (db.Deny(req, b.user_id) is IResult denied) return denied;
            if (!db.NoteTypes.Any(t => t.note_type_id == b.type_id)) return Results.NotFound();
            if (db.Allowed(b.user_id, "create_note", 1) != true) return Results.StatusCode(403);
            long now = Data_Store.Now();
            Note note = new()
            {
                note_id = ++db.LastNoteId, note_type = b.type_id, note_account = b.user_id,
                note_name = b.note_name ?? "", note_data = b.note_data ?? "", note_date_create = now, note_date_edit = now
            };
            db.Notes.Add(note);
            return Results.Ok(note);
        });
        api.MapPost("/notes/{id:int}", (HttpRequest req, int id, NoteBody b) =>
            db.OwnNote(req, id, b.user_id, out Note note) ?? Results.Ok(note));
        api.MapGet("/notes/user/{userId:int}", (HttpRequest req, int userId) =>
            db.Deny(req, userId) ?? Results.Ok(db.Notes.Where(n => n.note_account == userId)));
        api.MapPut("/notes/{id:int}", (HttpRequest req, int id, NoteBody b) =>
        {
            if (db.OwnNote(req, id, b.user_id, out Note note) is IResult denied) return denied;
            note.note_name = b.note_name ?? note.note_name;
            note.note_data = b.note_data ?? note.note_data;
            note.note_date_edit = Data_Store.Now();
            return Results.Ok(note);
        });
        api.MapDelete("/notes/{id:int}", (HttpRequest req, int id, int userId) =>
        {
            if (db.OwnNote(req, id, userId, out Note note) is IResult denied) return denied;
            db.Notes.Remove(note);
            return Results.Ok();
        });
        api.MapPut("/notes/{id:int}/files", (HttpRequest req, int id, NoteBody b) =>
        {
            if (db.OwnNote(req, id, b.user_id, out Note note) is IResult denied) return denied;
            foreach (int fileId in b.file_ids ?? new())
            {
                if (db.OwnFile(req, fileId, b.user_id, out _) is IResult deniedFile) return deniedFile;
            }
            note.FileIds = (b.file_ids ?? new()).Distinct().ToList();
            return Results.Ok();
        });
        api.MapPost("/notes/{id:int}/files", (HttpRequest req, int id, NoteBody b) =>
            db.OwnNote(req, id, b.user_id, out Note note) ?? Results.Ok(db.Files.Where(f => note.FileIds.Contains(f.file_id))));

        // Файлы
        api.MapPost("/files/upload", (HttpRequest req, FileBody b) =>
        {
            if (db.Deny(req, b.account_id) is IResult denied) return denied;
            if (db.Allowed(b.account_id, "upload_file", 1) != true) return Results.StatusCode(403);
            string data = b.file_data ?? "";
            if (data.Length / 4 * 3 > db.TariffOf(b.account_id).maximum_file_size * 1024L * 1024L) return Results.StatusCode(413);
            long now = Data_Store.Now();
            FileEntry file = new()
            {
                file_id = ++db.LastFileId, file_account = b.account_id, file_name = b.file_name ?? "",
                file_data = data, file_date_create = now, file_date_edit = now
            };
            db.Files.Add(file);
            return Results.Ok(file);
        });
        api.MapPost("/files/download/{id:int}", (HttpRequest req, int id, FileBody b) =>
            db.OwnFile(req, id, b.user_id, out FileEntry file) ?? Results.Ok(file));
        api.MapPut("/files/update/{id:int}", (HttpRequest req, int id, FileBody b) =>
        {
            if (db.OwnFile(req, id, b.user_id, out FileEntry file) is IResult denied) return denied;
            file.file_name = b.file_name ?? file.file_name;
            file.file_data = b.file_data ?? file.file_data;
            file.file_date_edit = Data_Store.Now();
            return Results.Ok(file);
        });
        api.MapPost("/files/delete/{id:int}", (HttpRequest req, int id, FileBody b) =>
        {
            if (db.OwnFile(req, id, b.user_id, out FileEntry file) is IResult denied) return denied;
            db.Files.Remove(file);
            db.Notes.ForEach(n => n.FileIds.Remove(id));
            return Results.Ok();
        });
        api.MapGet("/files/user/{userId:int}", (HttpRequest req, int userId) =>
            db.Deny(req, userId) ?? Results.Ok(db.Files.Where(f => f.file_account == userId)));
        api.MapPost("/files/get-note-names", (HttpRequest req, FileBody b) =>
        {
            if (db.TokenUser(req) is not int userId) return Results.Unauthorized();
            Dictionary<int, string> names = new();
            foreach (int fileId in b.file_ids ?? new())
            {
                if (db.OwnFile(req, fileId, userId, out _) is IResult denied) return denied;
                if (db.Notes.Find(n => n.FileIds.Contains(fileId)) is Note note) names[fileId] = note.note_name;
            }
            return Results.Ok(names);
        });

        // Типы заметок
        api.MapGet("/note-types", (HttpRequest req) =>
            db.TokenUser(req) == null ? Results.Unauthorized() : Results.Ok(db.NoteTypes));
        api.MapGet("/note-types/{id:int}", (HttpRequest req, int id) =>
        {
            if (db.TokenUser(req) == null) return Results.Unauthorized();
            return db.NoteTypes.Find(t => t.note_type_id == id) is NoteType type ? Results.Ok(type) : Results.NotFound();
        });

        // Тарифы
        api.MapGet("/tariffs", () => Results.Ok(db.Tariffs));
        api.MapGet("/tariffs/{id:int}", (int id) =>
            db.Tariffs.Find(t => t.tariff_id == id) is Tariff tariff ? Results.Ok(tariff) : Results.NotFound());
        api.MapGet("/tariffs/user/{userId:int}", (HttpRequest req, int userId) =>
            db.Deny(req, userId) ?? Results.Ok(db.TariffOf(userId)));
        api.MapPost("/tariffs/check-action/{userId:int}", (HttpRequest req, int userId, ActionBody b) =>
        {
            if (db.Deny(req, userId) is IResult denied) return denied;
            return db.Allowed(userId, b.action, b.count) is bool allowed ? Results.Ok(new { allowed }) : Results.BadRequest();
        });
        // Бесплатный тариф по умолчанию не кончается: он всегда активен и без даты окончания
        api.MapGet("/tariffs/check-active/{userId:int}", (HttpRequest req, int userId) =>
            db.Deny(req, userId) ?? Results.Ok(new { isActive = db.TariffOf(userId).tariff_default }));
        api.MapGet("/tariff/finish-date", (HttpRequest req) =>
            db.TokenUser(req) == null ? Results.Unauthorized() : Results.Ok(new { date_finished = 0L }));

        // Обновления
        api.MapGet("/updates", (HttpRequest req) =>
            db.TokenUser(req) == null ? Results.Unauthorized() : Results.Ok(db.Releases));
        api.MapGet("/updates/latest/{platform}", (HttpRequest req, string platform) =>
        {
            if (db.TokenUser(req) == null) return Results.Unauthorized();
            Release? latest = db.Releases.Where(r => r.platform.Equals(platform, StringComparison.OrdinalIgnoreCase))
                .MaxBy(r => Version.Parse(r.version));
            return latest == null ? Results.NotFound() : Results.Ok(latest);
        });
        api.MapGet("/download/{platform}/{version}", (string platform, string version) =>
        {
            if (!db.Releases.Any(r => r.platform.Equals(platform, StringComparison.OrdinalIgnoreCase) && r.version == version))
                return Results.NotFound();
            byte[] installer = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "MyMemorySetup.placeholder"));
            return Results.File(installer, "application/octet-stream", $"MyMemorySetup_{version}.exe");
        });

        return app;
    }
}
