/*
 * Tests the account calls of UserModel end to end against the server shared by the "server"
 * collection. It covers registration, e-mail verification, login, lookup by email and id, password
 * reset, and refusals for a wrong password, a taken email and a wrong code. Codes are read back
 * with Mail_Stub.LastCode. Each test registers a fresh address from Server_Fixture.NewEmail, so
 * tests never share an account.
 */
using MyMemory.API.Models;
using MyMemory.API.Objects;
using MyMemory.Server;

namespace MyMemory.API.Tests;

[Collection("server")]
public class Account_Tests
{
    [Fact]
    public async Task Register_verify_login_and_read_the_user()
    {
        string email = Server_Fixture.NewEmail();
        Assert.Equal(0, (await UserModel.RegisterUserAsync("Anna", email, "+12345", "secret1")).Code);

        Assert.True(await UserModel.SendVerificationCodeAsync(email));
        Assert.True(await UserModel.VerifyCodeAsync(email, Mail_Stub.LastCode(email)!));

        string token = await UserModel.LoginUserAsync(email, "secret1");
        UserObject byEmail = await UserModel.GetUserByEmailAsync(email, token);
        UserObject byId = await UserModel.GetUserByIdAsync(byEmail.Id, token);
        Assert.Equal(("Anna", email, "+12345"), (byId.Name, byId.Email, byId.NumberPhone));
        // The one-minute bound checks that the date is set at registration without relying on
        // exact timing.
        Assert.True((DateTime.Now - byId.RegistrationDate).TotalMinutes < 1);
    }

    [Fact]
    public async Task Password_reset_lets_the_new_password_in()
    {
        string email = Server_Fixture.NewEmail();
        await UserModel.RegisterUserAsync("Boris", email, "+1", "old-pass");

        Assert.True(await UserModel.SendPasswordResetCodeAsync(email));
        Assert.True(await UserModel.ResetPasswordAsync(email, Mail_Stub.LastCode(email)!, "new-pass"));

        Assert.NotEmpty(await UserModel.LoginUserAsync(email, "new-pass"));
        await Assert.ThrowsAnyAsync<Exception>(() => UserModel.LoginUserAsync(email, "old-pass"));
    }

    [Fact]
    public async Task Wrong_password_taken_email_and_wrong_code_are_refused()
    {
        string email = Server_Fixture.NewEmail();
        await UserModel.RegisterUserAsync("Vera", email, "+1", "secret1");

        await Assert.ThrowsAnyAsync<Exception>(() => UserModel.LoginUserAsync(email, "wrong"));
        // The server answers a reused email with Conflict, which the test expects as Code -1.
        Assert.Equal(-1, (await UserModel.RegisterUserAsync("Vera 2", email, "+2", "other")).Code);

        await UserModel.SendVerificationCodeAsync(email);
        // Codes are six digits, so choosing whichever of the two fixed codes differs from the one
        // sent guarantees a wrong code.
        string wrongCode = Mail_Stub.LastCode(email) == "000000" ? "111111" : "000000";
        Assert.False(await UserModel.VerifyCodeAsync(email, wrongCode));
        Assert.False(await UserModel.ResetPasswordAsync(email, wrongCode, "stolen"));
    }
}
