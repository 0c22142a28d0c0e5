/*
 * Exercises the user endpoints through real HTTP calls. These cover sign-up with a mailed token,
 * password setting and sign-in, encrypted sign-in, password reset, mailed one-time codes, profile
 * reads and updates, step and voting flags, listing and counting, and deletion. Mails and reset
 * tokens are read back from the ScheduledMails and PasswordResetTokens tables, so the rows must
 * already be written when the request returns. Every test makes fresh addresses with NewMail,
 * which keeps tests that share the class database apart. Encrypt builds the encrypted sign-in
 * payload with the program's own EncryptionKey.
 */
using System.Security.Cryptography;
using System.Text;
using com.brimedor.Models;
using Com.Brimedor.Domains.Enums;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Api.Tests;

public class UsersTests(TestApp app) : IClassFixture<TestApp>
{
    /// <summary>
    /// A random 32-hex local part keeps every address unique in the shared database.
    /// </summary>
    private static string NewMail() => $"{Guid.NewGuid():N}@mail.local";

    private string MailTo(string mail)
    {
        using var db = app.Db();
        // Orders by Id in the query, then Last runs in memory after ToList, giving the newest mail
        // to that address. The call throws if the address has no mail.
        return db.ScheduledMails.Where(m => m.EmailReceivers == mail).OrderBy(m => m.Id).ToList().Last().Content;
    }

    private string TokenOf(string mail)
    {
        using var db = app.Db();
        var userId = db.Users.Single(u => u.Email == mail).UserId;
        // Single throws unless exactly one user has the address. The token returned is that user's
        // newest, by Id.
        return db.PasswordResetTokens.Where(t => t.UserId == userId).OrderBy(t => t.Id).ToList().Last().Token;
    }

    private Task<JObject> SignIn(string mail, string password, int status = 200)
        => app.CreateClient().PostJson("/Users/oauth/sign-in2", new { email = mail, password }).Wrapped(status);

    private async Task<string> SignedUpWithPassword(string mail, string password)
    {
        // The sign-up body is the bare email serialized as a JSON string, not an object.
        await app.CreateClient().PostJson("/Users/oauth/sign-up", mail).Wrapped();
        await app.CreateClient().PostJson("/Users/oauth/set_password", new { token = TokenOf(mail), password }).Wrapped();
        return (string)(await SignIn(mail, password))["data"]!["token"];
    }

    [Fact]
    public async Task SignUpMailsATokenThatSetsThePasswordOnce()
    {
        var mail = NewMail();

        var signedUp = await app.CreateClient().PostJson("/Users/oauth/sign-up", mail).Wrapped();
        var token = TokenOf(mail);
        var set = await app.CreateClient().PostJson("/Users/oauth/set_password", new { token, password = "Secret-1" }).Wrapped();
        // Reusing the same token must be refused with 400 and hasError set, so a token sets the
        // password only once.
        var reused = await app.CreateClient().PostJson("/Users/oauth/set_password", new { token, password = "Other-2" }).Wrapped(400);
        var signedIn = await SignIn(mail, "Secret-1");
        var current = await app.ClientWith((string)signedIn["data"]!["token"]).GetAsync("/Users/current").Wrapped();

        Assert.Equal(mail, (string)signedUp["data"]!["email"]);
        // The mailed content must contain the very token stored for the user.
        Assert.Contains(token, MailTo(mail));
        Assert.False(string.IsNullOrEmpty((string)set["data"]!["token"]));
        Assert.True(reused.Value<bool>("hasError"));
        Assert.Equal(mail, (string)current["data"]!["email"]);
    }

    [Fact]
    public async Task AWrongPasswordOrAnUnsetOneIsRefused()
    {
        var mail = NewMail();
        await SignedUpWithPassword(mail, "Right-1");
        var unset = NewMail();
        await app.CreateClient().PostJson("/Users/oauth/sign-up", unset).Wrapped();

        // Three refusals: a wrong password for a real user, a user who signed up but never set a
        // password, and an address with no user at all.
        var wrong = await SignIn(mail, "Wrong-1", 400);
        await SignIn(unset, "Any-1", 400);
        await SignIn(NewMail(), "Right-1", 400);

        Assert.True(wrong.Value<bool>("hasError"));
    }

    [Fact]
    public async Task EncryptedSignInCreatesTheAccountOnceThenFindsIt()
    {
        // "0x" plus 32 hex digits gives an address unique per run, and the first assertion shows
        // it becomes the user id.
        var address = "0x" + Guid.NewGuid().ToString("N");
        var payload = Encrypt(new { address, email = NewMail(), name = "Ada" });

        var first = await app.CreateClient().PostJson("/Users/oauth/sign-in", payload).Wrapped();
        // The identical payload is sent twice. The count of exactly one row proves the second call
        // finds the user instead of creating another.
        var second = await app.CreateClient().PostJson("/Users/oauth/sign-in", payload).Wrapped();
        var current = await app.ClientWith((string)second["data"]!["token"]).GetAsync("/Users/current").Wrapped();

        Assert.Equal(address, (string)first["data"]!["userId"]);
        Assert.Equal("Ada", (string)current["data"]!["firstname"]);
        using var db = app.Db();
        Assert.Equal(1, db.Users.Count(u => u.UserId == address));
    }

    [Fact]
    public async Task ResetPasswordTakesAFreshTokenOnly()
    {
        var mail = NewMail();
        await SignedUpWithPassword(mail, "Old-1");

        await app.CreateClient().PostJson("/Users/oauth/reset_password", new { email = mail }).Wrapped();
        var expired = TokenOf(mail);
        using (var db = app.Db())
        {
            // Backdating by a minute leaves the token stored but already past its expiry.
            db.PasswordResetTokens.Single(t => t.Token == expired).ExpirationDateTime = DateTime.UtcNow.AddMinutes(-1);
            db.SaveChanges();
        }
        // The expired token, an unknown token, and a reset request for an address with no user
        // must all get 400.
        await app.CreateClient().PutJson("/Users/oauth/reset_password", new { token = expired, password = "New-1" }).Wrapped(400);
        await app.CreateClient().PutJson("/Users/oauth/reset_password", new { token = "unknown", password = "New-1" }).Wrapped(400);
        await app.CreateClient().PostJson("/Users/oauth/reset_password", new { email = NewMail() }).Wrapped(400);

        // A fresh request stores a newer token, which TokenOf now returns because it takes the
        // highest Id.
        await app.CreateClient().PostJson("/Users/oauth/reset_password", new { email = mail }).Wrapped();
        Assert.Contains(TokenOf(mail), MailTo(mail));
        var reset = await app.CreateClient().PutJson("/Users/oauth/reset_password", new { token = TokenOf(mail), password = "New-1" }).Wrapped();

        // data is true on success. Afterwards the old password fails and the new one works.
        Assert.True(reset.Value<bool>("data"));
        await SignIn(mail, "Old-1", 400);
        await SignIn(mail, "New-1");
    }

    [Fact]
    public async Task TheMailedOneTimeCodeChecksOnce()
    {
        var mail = NewMail();
        var client = app.CreateClient();

        // The seed given here must be sent again with the check, and the mailed content is taken
        // to be the code itself.
        await client.PostJson("/Users/otp-login", new { seed = 7, user_id = mail }).Wrapped();
        var code = MailTo(mail);
        // Picks a six-digit guess certain to differ from the mailed code, so this check must fail.
        await client.PostJson("/Users/check-otp", new { seed = 7, user_id = mail, otp = code == "000000" ? "000001" : "000000" }).Wrapped(400);
        // The right code under a different seed must also fail.
        await client.PostJson("/Users/check-otp", new { seed = 8, user_id = mail, otp = code }).Wrapped(400);
        var checkedCode = await client.PostJson("/Users/check-otp", new { seed = 7, user_id = mail, otp = code }).Wrapped();
        // Checking the same code again fails, so a code is accepted once only.
        await client.PostJson("/Users/check-otp", new { seed = 7, user_id = mail, otp = code }).Wrapped(400);

        // hashed_user_id must be the lowercase hex SHA-256 of the email's UTF-8 bytes.
        var hashed = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(mail))).ToLowerInvariant();
        Assert.Equal(hashed, (string)checkedCode["data"]!["hashed_user_id"]);
        Assert.False(string.IsNullOrEmpty((string)checkedCode["data"]!["public_key"]));

        var (user, _) = app.SignedIn();
        // An email already belonging to a user is refused for one-time-code login.
        await client.PostJson("/Users/otp-login", new { seed = 7, user_id = user.Email }).Wrapped(400);
    }

    [Fact]
    public async Task ProfilesReadAndUpdateByTheRoleRules()
    {
        var (user, client) = app.SignedIn();
        var (_, admin) = app.SignedIn(Role.SUPERADMIN);

        // The self-update also sends role SUPERADMIN, yet the later read still shows USER, so a
        // user's own update does not change their role.
        await client.PutJson("/Users", new { firstname = "Grace", city = "Paris", role = "SUPERADMIN" }).Wrapped();
        var own = await admin.GetAsync($"/Users/{user.UserId}").Wrapped();
        // An ordinary user gets 403 updating by id, even their own. The superadmin may, role
        // included.
        await client.PutJson($"/Users/{user.UserId}", new { firstname = "Nope" }).Wrapped(403);
        await admin.PutJson($"/Users/{user.UserId}", new { firstname = "Hopper", role = "MODERATOR" }).Wrapped();
        var byAdmin = await client.GetAsync($"/Users/{user.UserId}").Wrapped();
        // An unknown id reads as 400, not 404.
        await client.GetAsync("/Users/nobody").Wrapped(400);

        Assert.Equal(("Grace", "Paris", "USER"), ((string)own["data"]!["firstname"], (string)own["data"]!["city"], (string)own["data"]!["role"]));
        Assert.Equal(("Hopper", "MODERATOR"), ((string)byAdmin["data"]!["firstname"], (string)byAdmin["data"]!["role"]));
    }

    [Fact]
    public async Task StepAndVotingAreSetOnTheGivenUser()
    {
        var (user, client) = app.SignedIn();
        var (_, committee) = app.SignedIn(Role.SCIENTIFICCOMMITTEE);

        // The user may set their own step, while an anonymous caller gets 401 and a committee
        // member 403. Toggle-voting reverses this: 403 for the user, allowed for the committee.
        // One toggle leaves the stored row with step 3 and VoteEnabled true.
        await client.PutAsync($"/Users/{user.UserId}/step/3", null).Wrapped();
        await app.CreateClient().PutAsync($"/Users/{user.UserId}/step/4", null).Wrapped(401);
        await committee.PutAsync($"/Users/{user.UserId}/step/5", null).Wrapped(403);
        await client.PutAsync($"/Users/{user.UserId}/toggle-voting", null).Wrapped(403);
        await committee.PutAsync($"/Users/{user.UserId}/toggle-voting", null).Wrapped();

        using var db = app.Db();
        var stored = db.Users.Single(u => u.UserId == user.UserId);
        Assert.Equal((3, true), (stored.Step, stored.VoteEnabled));
    }

    [Fact]
    public async Task UsersArePagedFilteredAndCounted()
    {
        // An 8-hex tag marks this test's users, so searches skip rows from other tests in the same
        // database.
        var tag = Guid.NewGuid().ToString("N")[..8];
        var (_, client) = app.SignedIn();
        // Four users get last name Name{tag}. Only the moderator creates an article, making it the
        // sole user that the porteurProjetOnly filter should return.
        foreach (var role in new[] { Role.USER, Role.USER, Role.USER, Role.MODERATOR })
        {
            var (_, named) = app.SignedIn(role);
            await named.PutJson("/Users", new { firstname = "F", lastname = $"Name{tag}" }).Wrapped();
            if (role == Role.MODERATOR)
                await named.PostJson("/Articles", new { title = "T", description = "D", proposalId = "p", descriptionProposition = "d" }).Wrapped();
        }
        using (var db = app.Db())
        {
            // Soft-deletes one USER, so three of the four stay visible.
            db.Users.First(u => u.Lastname == $"Name{tag}" && u.Role == Role.USER).DeletedAt = DateTime.UtcNow;
            db.SaveChanges();
        }

        // Searching the lowercase "name"+tag expects a case-insensitive match. Three visible rows
        // with pageSize 1 give totalRowCount 3, pageCount 3, rowCount 1 and currentPage 2.
        var page = await client.GetAsync($"/Users?search=name{tag}&pageSize=1&page=2").Wrapped();
        var moderators = await client.GetAsync($"/Users?search={tag}&role=MODERATOR").Wrapped();
        var owners = await client.GetAsync($"/Users?search={tag}&porteurProjetOnly=true").Wrapped();
        // The global moderator count is read before and after adding one moderator, so rows from
        // other tests cancel out of the difference.
        var countBefore = (int)(await client.GetAsync("/Users/count?role=MODERATOR").Wrapped())["data"]!;
        app.SignedIn(Role.MODERATOR);
        var countAfter = (int)(await client.GetAsync("/Users/count?role=MODERATOR").Wrapped())["data"]!;

        Assert.Equal((3, 3, 1, 2), ((int)page["data"]!["totalRowCount"], (int)page["data"]!["pageCount"], (int)page["data"]!["rowCount"], (int)page["data"]!["currentPage"]));
        Assert.Equal("MODERATOR", (string)moderators["data"]!["rows"]!.Single()["role"]);
        Assert.Equal("MODERATOR", (string)owners["data"]!["rows"]!.Single()["role"]);
        Assert.Equal(countBefore + 1, countAfter);
    }

    [Fact]
    public async Task DeletedUsersAreSkippedAndNoLongerSignIn()
    {
        var mail = NewMail();
        var token = await SignedUpWithPassword(mail, "Pass-1");
        var (other, _) = app.SignedIn();
        var (_, client) = app.SignedIn();

        // One user is deleted by another, and the password user deletes themself through
        // /Users/me.
        await client.DeleteAsync($"/Users/{other.UserId}").Wrapped();
        await app.ClientWith(token).DeleteAsync("/Users/me").Wrapped();

        // Afterwards both deleted users read as 400, and the deleted user's token and password
        // stop working. Their row is kept with DeletedAt set.
        await client.GetAsync($"/Users/{other.UserId}").Wrapped(400);
        await app.ClientWith(token).GetAsync("/Users/current").Wrapped(400);
        await SignIn(mail, "Pass-1", 400);
        using var db = app.Db();
        Assert.NotNull(db.Users.Single(u => u.Email == mail).DeletedAt);
    }

    private EncryptedData Encrypt(object request)
    {
        using var aes = Aes.Create();
        // The key is the UTF-8 bytes of EncryptionKey, so their count must be a valid AES key size
        // of 16, 24 or 32.
        aes.Key = Encoding.UTF8.GetBytes(app.Service<IOptions<AppSettings>>().Value.EncryptionKey);
        aes.GenerateIV();
        // Each call gets a random IV and encrypts the JSON with CBC under the default PKCS7
        // padding. The IV and ciphertext are sent Base64-encoded side by side.
        var token = aes.EncryptCbc(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request)), aes.IV);
        return new EncryptedData { Iv = Convert.ToBase64String(aes.IV), Token = Convert.ToBase64String(token) };
    }

    private record EncryptedData
    {
        public string Iv { get; init; }
        public string Token { get; init; }
    }
}
