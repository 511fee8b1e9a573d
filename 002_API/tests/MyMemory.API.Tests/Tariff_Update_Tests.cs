/*
 * Tests tariff limits, update listings and installer downloads through the client models against
 * the shared server. A fresh user's tariff costs 0, and the tests read its limits from the server
 * rather than hard-coding them. The limit test fills notes and files up to those limits, then
 * expects note creation, the import check and the import itself to be refused. The platform tests
 * need no server: they check how UpdateObject maps platform names, including case differences and
 * the "maxos" spelling, and that an unknown name throws.
 */
using MyMemory.API.Models;
using MyMemory.API.Models.Installer;
using MyMemory.API.Objects;
using MyMemory.API.Objects.Installer;

namespace MyMemory.API.Tests;

[Collection("server")]
public class Tariff_Update_Tests
{
    [Fact]
    public async Task Tariffs_are_read_and_actions_checked()
    {
        UserObject user = await Server_Fixture.LoginNewUser();

        List<TariffObject> tariffs = await TariffModel.GetAllTariffsAsync();
        TariffObject own = await TariffModel.GetTariffByUserIdAsync(user.Id, ApiClient.Token);
        TariffObject byId = await TariffModel.GetTariffByIdAsync(own.Id);
        // At least one tariff must cost money, while the user's own tariff, read again by id,
        // costs 0.
        Assert.Contains(tariffs, t => t.Cost > 0);
        Assert.Equal((0f, own.Name, own.MaxNotesCount), (byId.Cost, byId.Name, byId.MaxNotesCount));

        Assert.True(await TariffModel.CheckActionAllowedAsync(user.Id, TariffModel.Action.create_note, ApiClient.Token));
        // The count is how many more items are planned. With no files yet, exactly MaxFileCount
        // fits and one more does not.
        Assert.True(await TariffModel.CheckActionAllowedAsync(user.Id, TariffModel.Action.upload_file, ApiClient.Token, own.MaxFileCount));
        Assert.False(await TariffModel.CheckActionAllowedAsync(user.Id, TariffModel.Action.upload_file, ApiClient.Token, own.MaxFileCount + 1));
        Assert.True(await TariffModel.CheckActiveTariffAsync(user.Id, ApiClient.Token));
        // The tariff has no finish date, which the client is expected to give as null.
        Assert.Null(await TariffModel.GetTariffFinishDateAsync(ApiClient.Token));
    }

    [Fact]
    public async Task A_reached_limit_stops_notes_and_imports()
    {
        UserObject user = await Server_Fixture.LoginNewUser();
        TariffObject tariff = await TariffModel.GetTariffByUserIdAsync(user.Id, ApiClient.Token);
        int noteId = 0;
        for (int i = 0; i < tariff.MaxNotesCount; i++)
            noteId = await NoteModel.CreateNoteAsync(1, user.Id, $"Note {i}", "{}", ApiClient.Token);
        var fileIds = new List<int>();
        for (int i = 0; i < tariff.MaxFileCount; i++)
            fileIds.Add(await FileModel.UploadFileAsync(user.Id, $"f{i}.txt", "AAE=", ApiClient.Token));
        // With every note and file slot used, linking one file means an export that carries files
        // needs room the tariff lacks.
        await NoteModel.UpdateNoteFilesLinkAsync(noteId, user.Id, fileIds.GetRange(0, 1), ApiClient.Token);

        Assert.False(await TariffModel.CheckActionAllowedAsync(user.Id, TariffModel.Action.create_note, ApiClient.Token));
        // A refused create gives -1 rather than throwing.
        Assert.Equal(-1, await NoteModel.CreateNoteAsync(1, user.Id, "One too many", "{}", ApiClient.Token));
        string exported = await NoteModel.ExportNote(noteId, user.Id, ApiClient.Token);
        Assert.False(await NoteModel.CheckImportNoteFile(exported, user.Id, ApiClient.Token));
        // Exported with false, the same note passes the check, so the refusal above comes from its
        // linked file.
        Assert.True(await NoteModel.CheckImportNoteFile(await NoteModel.ExportNote(noteId, user.Id, ApiClient.Token, false), user.Id, ApiClient.Token));
        // Importing anyway must throw rather than return a failure value.
        await Assert.ThrowsAnyAsync<Exception>(() => NoteModel.ImportNote(exported, user.Id, ApiClient.Token));
    }

    [Fact]
    public async Task Updates_are_read_and_the_installer_downloaded()
    {
        await Server_Fixture.LoginNewUser();

        UpdateObject latest = await UpdateModel.GetLatestUpdateAsync(EnumPlatforms.Platforms.Windows, ApiClient.Token);
        List<UpdateObject> all = await UpdateModel.GetAllUpdatesAsync(ApiClient.Token);
        Assert.Equal(EnumPlatforms.Platforms.Windows, latest.Platform_e);
        // The latest release must be the highest version as parsed by Version.Parse, so "1.10.0"
        // would beat "1.9.0", unlike in a plain string comparison.
        Assert.Equal(all.Where(u => u.Platform_e == EnumPlatforms.Platforms.Windows).Max(u => Version.Parse(u.Version)), Version.Parse(latest.Version));
        // A platform with no releases gives null.
        Assert.Null(await UpdateModel.GetLatestUpdateAsync(EnumPlatforms.Platforms.IOS, ApiClient.Token));

        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "MyMemorySetup_" + latest.Version + ".exe");
        // The download takes no token, only platform, version and target path.
        Assert.True(await InstallerModel.DownloadInstallerAsync(latest.Platform, latest.Version, path));
        Assert.NotEmpty(File.ReadAllBytes(path));
        // A version with no release is reported as false, not as an exception.
        Assert.False(await InstallerModel.DownloadInstallerAsync(latest.Platform, "0.0.1", path + ".old"));
    }

    /// <summary>
    /// Names match without regard to case ("linux", "iOS"), and the spelling "maxos" also maps to
    /// macOS.
    /// </summary>
    [Theory]
    [InlineData("Windows", EnumPlatforms.Platforms.Windows)]
    [InlineData("linux", EnumPlatforms.Platforms.Linux)]
    [InlineData("macOS", EnumPlatforms.Platforms.macOS)]
    [InlineData("maxos", EnumPlatforms.Platforms.macOS)]
    [InlineData("Android", EnumPlatforms.Platforms.Android)]
    [InlineData("iOS", EnumPlatforms.Platforms.IOS)]
    public void A_platform_name_gives_its_platform(string name, EnumPlatforms.Platforms platform)
    {
        Assert.Equal(platform, new UpdateObject { Platform = name }.Platform_e);
    }

    [Fact]
    public void An_unknown_platform_name_throws()
    {
        // Any exception type is accepted for an unknown platform name.
        Assert.ThrowsAny<Exception>(() => new UpdateObject { Platform = "BeOS" }.Platform_e);
    }
}
