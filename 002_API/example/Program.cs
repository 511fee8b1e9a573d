// Пример работы с MyMemory.API: dotnet run --project 002_API/example -- <server url> <email> <password>
using MyMemory.API;
using MyMemory.API.Models;
using MyMemory.API.Objects;
using MyMemory.Engine.Engines;
using MyMemory.Engine.Objects;

// args[0] must be an absolute URL, or the Uri constructor throws. With fewer than three arguments,
// the indexing throws before any request is sent.
ApiClient.Client.BaseAddress = new Uri(args[0]);
string email = args[1], password = args[2];

// Регистрация (аккаунт может уже существовать) и вход
ErrorCodeUI registration = await UserModel.RegisterUserAsync("Example user", email, "+10000000000", password);
// A failed registration is not fatal, for example when the account already exists. The code goes
// on to log in with the same credentials, so the sample can be rerun with one email.
Console.WriteLine(registration.Code == 0 ? $"registered {email}" : $"not registered ({registration.data}), logging in");
// The token and the loaded user are stored on the static ApiClient and passed to every later call.
ApiClient.Token = await UserModel.LoginUserAsync(email, password);
ApiClient.ThisUser = await UserModel.GetUserByEmailAsync(email, ApiClient.Token);
Console.WriteLine($"user {ApiClient.ThisUser.Id}: {ApiClient.ThisUser.Name} <{ApiClient.ThisUser.Email}>");

// Заметка-словарь с двумя записями
NoteTypeObject dictionaryType = (await NoteTypeModel.GetAllNoteTypesAsync(ApiClient.Token)).First(t => t.TechName == "dictionary");
Dictionary dictionary = new() { Description = "Words to remember" };
dictionary.Objects.Add(new DictionaryObject { Title = "memory", Data = "the faculty of keeping things in mind" });
dictionary.Objects.Add(new DictionaryObject { Title = "note", Data = "a short record of something" });
// ConvertToData turns the dictionary into the note's data string, and ExtractData below reads it
// back.
int noteId = await NoteModel.CreateNoteAsync(dictionaryType.Id, ApiClient.ThisUser.Id, "My dictionary",
    DictionaryEngine.ConvertToData(dictionary), ApiClient.Token);

NoteObject created = await NoteModel.GetNoteByIdAsync(noteId, ApiClient.ThisUser.Id, ApiClient.Token);
Console.WriteLine(created == null ? "the note was not created" : $"created note {created.Id} '{created.Name}':");
// If the note could not be read back, an empty collection stands in, so the loop never
// dereferences null.
foreach (DictionaryObject entry in created == null ? [] : DictionaryEngine.ExtractData(created.Data)!.Objects)
    Console.WriteLine($"  {entry.Title}: {entry.Data}");

// Заметки пользователя с их типами
foreach (NoteObject note in await NoteModel.GetNotesByUserIdAsync(ApiClient.ThisUser.Id, ApiClient.Token))
{
    // Each note costs one extra request to look up its type name.
    NoteTypeObject type = await NoteTypeModel.GetNoteTypeByIdAsync(note.TypeId, ApiClient.Token);
    Console.WriteLine($"note {note.Id} '{note.Name}' ({type.Name}), edited {note.DateEdit:g}");
}

// Ограничения тарифа
TariffObject tariff = await TariffModel.GetTariffByUserIdAsync(ApiClient.ThisUser.Id, ApiClient.Token);
Console.WriteLine($"tariff {tariff.Name}: {tariff.MaxNotesCount} notes, {tariff.MaxFileCount} files, {tariff.MaxFileSize} Mb a file, cost {tariff.Cost}");
