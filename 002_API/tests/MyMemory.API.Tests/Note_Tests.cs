/*
 * Tests the note, file and note-type models against the shared server, plus the local engines and
 * validation. Each server test first logs in a new user through Server_Fixture.LoginNewUser, which
 * sets ApiClient.Token and ApiClient.ThisUser. The TypeId and UploadFile helpers read those static
 * values, so they only work after that login. The tests cover note and file create, read, update
 * and delete, linking files to notes, export and import, and cached note types. A last test, with
 * no server calls, round-trips DictionaryEngine and ContactEngine data, searches it, and checks
 * Validation.IsSafeString.
 */
using MyMemory.API.Models;
using MyMemory.API.Objects;
using MyMemory.Engine.Engines;
using MyMemory.Engine.Objects;
using Newtonsoft.Json;

namespace MyMemory.API.Tests;

[Collection("server")]
public class Note_Tests
{
    /// <summary>
    /// Finds the type by tech name, not by a fixed id. First throws if the server has no such type.
    /// </summary>
    private static async Task<int> TypeId(string techName) =>
        (await NoteTypeModel.GetAllNoteTypesAsync(ApiClient.Token)).First(t => t.TechName == techName).Id;

    /// <summary>
    /// Sends the text as base64 of its UTF-8 bytes. The import test compares the imported file's
    /// data against this same encoding.
    /// </summary>
    private static async Task<int> UploadFile(string name, string text) =>
        await FileModel.UploadFileAsync(ApiClient.ThisUser.Id, name, Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text)), ApiClient.Token);

    [Fact]
    public async Task Notes_are_created_read_updated_and_deleted()
    {
        UserObject user = await Server_Fixture.LoginNewUser();
        int typeId = await TypeId("dictionary");
        string data = DictionaryEngine.ConvertToData(new Dictionary { Description = "words" });

        int first = await NoteModel.CreateNoteAsync(typeId, user.Id, "First note", data, ApiClient.Token);
        // This overload returns int? and gives null when no note is created, as the next test
        // shows. Here it must succeed, which second!.Value below relies on.
        int? second = await NoteModel.CreateNoteAsync(new NoteObject { TypeId = typeId, Name = "Second note", Data = data }, user.Id, ApiClient.Token);

        NoteObject note = await NoteModel.GetNoteByIdAsync(first, user.Id, ApiClient.Token);
        Assert.Equal((typeId, user.Id, "First note", data), (note.TypeId, note.UserId, note.Name, note.Data));
        // Comparing the name sequences also checks order: notes must come back in creation order.
        Assert.Equal(["First note", "Second note"], (await NoteModel.GetNotesByUserIdAsync(user.Id, ApiClient.Token)).Select(n => n.Name));

        Assert.True(await NoteModel.UpdateNoteAsync(first, user.Id, "Renamed", "{}", null, ApiClient.Token));
        NoteObject updated = await NoteModel.GetNoteByIdAsync(first, user.Id, ApiClient.Token);
        Assert.Equal(("Renamed", "{}"), (updated.Name, updated.Data));
        // Uses >= because both edit times can fall in the same millisecond.
        Assert.True(updated.DateEdit >= note.DateEdit);

        Assert.True(await NoteModel.DeleteNoteAsync(second!.Value, user.Id, ApiClient.Token));
        // A deleted note reads back as null rather than throwing.
        Assert.Null(await NoteModel.GetNoteByIdAsync(second.Value, user.Id, ApiClient.Token));
        Assert.Single(await NoteModel.GetNotesByUserIdAsync(user.Id, ApiClient.Token));
    }

    [Fact]
    public async Task A_note_object_without_data_or_name_is_not_created()
    {
        UserObject user = await Server_Fixture.LoginNewUser();

        // Each object lacks one of Name or Data. The empty list below confirms that neither
        // attempt left a note behind.
        Assert.Null(await NoteModel.CreateNoteAsync(new NoteObject { TypeId = 1, Name = "No data" }, user.Id, ApiClient.Token));
        Assert.Null(await NoteModel.CreateNoteAsync(new NoteObject { TypeId = 1, Data = "{}" }, user.Id, ApiClient.Token));
        Assert.Empty(await NoteModel.GetNotesByUserIdAsync(user.Id, ApiClient.Token));
    }

    [Fact]
    public async Task Files_are_uploaded_downloaded_updated_and_deleted()
    {
        UserObject user = await Server_Fixture.LoginNewUser();
        string dir = Directory.CreateTempSubdirectory().FullName;
        // Byte 250 is above 127, so the round trip would catch any step that mangles non-ASCII
        // bytes.
        File.WriteAllBytes(Path.Combine(dir, "in.bin"), [0, 1, 2, 250]);
        string content = FileModel.ConvertFileToString(Path.Combine(dir, "in.bin"));

        int fileId = await FileModel.UploadFileAsync(user.Id, "in.bin", content, ApiClient.Token);
        FileObject file = await FileModel.DownloadFileAsync(fileId, user.Id, ApiClient.Token);
        FileModel.ConvertStringToFile(file.Data, Path.Combine(dir, "out.bin"));
        Assert.Equal(("in.bin", user.Id), (file.Name, file.UserId));
        Assert.Equal(new byte[] { 0, 1, 2, 250 }, File.ReadAllBytes(Path.Combine(dir, "out.bin")));

        // The update sends new base64 content directly, and both name and data must change.
        Assert.True(await FileModel.UpdateFileAsync(fileId, user.Id, "renamed.bin", "AAE=", ApiClient.Token));
        FileObject updated = Assert.Single(await FileModel.GetFilesByUserIdAsync(user.Id, ApiClient.Token));
        Assert.Equal(("renamed.bin", "AAE="), (updated.Name, updated.Data));

        Assert.True(await FileModel.DeleteFileAsync(fileId, user.Id, ApiClient.Token));
        Assert.Empty(await FileModel.GetFilesByUserIdAsync(user.Id, ApiClient.Token));
        // Converting a file that does not exist must throw, not return empty content.
        Assert.ThrowsAny<Exception>(() => FileModel.ConvertFileToString(Path.Combine(dir, "missing.bin")));
    }

    [Fact]
    public async Task Files_are_linked_to_a_note_and_named_by_it()
    {
        UserObject user = await Server_Fixture.LoginNewUser();
        int noteId = await NoteModel.CreateNoteAsync(await TypeId("contact"), user.Id, "Friends", "[]", ApiClient.Token);
        int linked = await UploadFile("a.txt", "alpha");
        int free = await UploadFile("b.txt", "beta");

        // Links the file through UpdateNoteAsync's file id list; the import test links through
        // UpdateNoteFilesLinkAsync instead.
        Assert.True(await NoteModel.UpdateNoteAsync(noteId, user.Id, "Friends", "[]", [linked], ApiClient.Token));

        FileObject attached = Assert.Single(await FileModel.GetAttachedFileDataByNoteIdAsync(noteId, user.Id, ApiClient.Token));
        Assert.Equal((linked, "a.txt"), (attached.Id, attached.Name));
        // Both ids are asked for, but only the linked file gets an entry, mapped to its note's
        // name.
        Dictionary<int, string> names = await FileModel.GetNoteNamesByFileIdsAsync([linked, free], ApiClient.Token);
        Assert.Equal(new Dictionary<int, string> { [linked] = "Friends" }, names);
    }

    [Fact]
    public async Task An_exported_note_is_imported_as_a_new_note_with_its_files()
    {
        UserObject user = await Server_Fixture.LoginNewUser();
        int noteId = await NoteModel.CreateNoteAsync(await TypeId("dictionary"), user.Id, "Travel words", "{\"Description\":\"d\"}", ApiClient.Token);
        int fileId = await UploadFile("map.txt", "north");
        await NoteModel.UpdateNoteFilesLinkAsync(noteId, user.Id, [fileId], ApiClient.Token);

        string exported = await NoteModel.ExportNote(noteId, user.Id, ApiClient.Token);
        Assert.True(await NoteModel.CheckImportNoteFile(exported, user.Id, ApiClient.Token));
        await NoteModel.ImportNote(exported, user.Id, ApiClient.Token);

        // Import adds a second note, found as the only one whose id differs from the original.
        NoteObject imported = (await NoteModel.GetNotesByUserIdAsync(user.Id, ApiClient.Token)).Single(n => n.Id != noteId);
        Assert.Equal(("Travel words", "{\"Description\":\"d\"}"), (imported.Name, imported.Data));
        FileObject file = Assert.Single(await FileModel.GetAttachedFileDataByNoteIdAsync(imported.Id, user.Id, ApiClient.Token));
        // The imported note gets a new file with a new id, carrying the original's name and
        // content.
        Assert.NotEqual(fileId, file.Id);
        Assert.Equal(("map.txt", Convert.ToBase64String("north"u8.ToArray())), (file.Name, file.Data));
    }

    [Fact]
    public async Task Note_types_are_read_and_kept_for_five_minutes()
    {
        await Server_Fixture.LoginNewUser();
        // The true argument makes the call go to the server, as the null result for a bad token at
        // the end shows. These reads also fill the cache that the bad-token calls below depend on.
        List<NoteTypeObject> types = await NoteTypeModel.GetAllNoteTypesAsync(ApiClient.Token, true);
        NoteTypeObject contact = types.Single(t => t.TechName == "contact");

        NoteTypeObject byId = await NoteTypeModel.GetNoteTypeByIdAsync(contact.Id, ApiClient.Token, true);
        Assert.Equal((contact.Name, contact.Description), (byId.Name, byId.Description));

        // no valid token: the cache still answers, the server does not
        Assert.Same(types, await NoteTypeModel.GetAllNoteTypesAsync("bad-token"));
        Assert.Same(contact, await NoteTypeModel.GetNoteTypeByIdAsync(contact.Id, "bad-token"));
        // With true, the bad token reaches the server, which refuses it, and the call gives null.
        Assert.Null(await NoteTypeModel.GetAllNoteTypesAsync("bad-token", true));
    }

    [Fact]
    public void Engines_round_trip_their_data_and_search_it()
    {
        Dictionary dictionary = new() { Description = "d", Objects = [new() { Title = "Memory", Data = "recall" }] };
        Dictionary back = DictionaryEngine.ExtractData(DictionaryEngine.ConvertToData(dictionary))!;
        Assert.Equal(("d", "Memory", "recall"), (back.Description, back.Objects[0].Title, back.Objects[0].Data));
        // ContainsData matches substrings without regard to case: "CALL" is found in "recall".
        Assert.True(back.Objects[0].ContainsData("CALL"));
        Assert.False(back.Objects[0].ContainsData("xyz"));
        // A null Title must not break the search.
        Assert.True(DictionaryEngine.ExtractData("{\"Objects\":[{\"Title\":null,\"Data\":\"recall\"}]}")!.Objects[0].ContainsData("call"));

        ContactObject contact = new() { FName = "Ivan", LName = "Petrov", Email = ["ivan@mail.test"], NumberPhone = ["+7 900"] };
        // The numbers map in order to Id 3, TypeId 2 and UserId 1, as the next assertion checks.
        NoteObject note = ContactEngine.ToNoteObject([contact], "Friends", 3, 2, 1);
        ContactObject contactBack = ContactEngine.ExtractData(note.Data)!.Single();
        Assert.Equal((3, 2, 1, "Friends"), (note.Id, note.TypeId, note.UserId, note.Name));
        // Comparing the serialized JSON checks every contact field without ContactObject needing
        // its own equality.
        Assert.Equal(JsonConvert.SerializeObject(contact), JsonConvert.SerializeObject(contactBack));
        // The search reaches the last name, the e-mail list and the phone list, again without
        // regard to case.
        Assert.True(contactBack.ContainsData("petr"));
        Assert.True(contactBack.ContainsData("MAIL.TEST"));
        Assert.True(contactBack.ContainsData("900"));
        Assert.False(contactBack.ContainsData("anna"));
        // Stored data with null names and lists must still be searchable by first name.
        ContactObject stored = ContactEngine.ExtractData("[{\"LName\":null,\"FName\":\"Sidor\",\"Company\":null,\"Email\":null,\"NumberPhone\":null}]")!.Single();
        Assert.True(stored.ContainsData("sid"));

        Assert.True(MyMemory.Engine.Validation.IsSafeString("My travel words"));
        Assert.True(MyMemory.Engine.Validation.IsSafeString(""));
        // An apostrophe inside a name passes, while a quote followed by SQL text is rejected.
        Assert.True(MyMemory.Engine.Validation.IsSafeString("Anna O'Neil created a list"));
        Assert.False(MyMemory.Engine.Validation.IsSafeString("x'; DROP TABLE notes --"));
    }
}
