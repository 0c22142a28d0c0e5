/*
 * Boots the real program in memory through WebApplicationFactory and points its default connection
 * string at a PostgreSQL database whose name is unique to each factory instance. SignedIn and
 * SignedInWithArticle write rows directly through the program's own BrimedorContext. They then
 * hand back an HttpClient whose bearer token Token mints with the Secret from the program's
 * AppSettings. Socket uses the same token in its query string and completes the JSON handshake
 * before returning. HttpExtensions lets each test check both the HTTP status and the envelope's
 * statusCode field in one awaited call.
 */
using System.Net.Http.Headers;
using System.Net.WebSockets;
using System.Security.Claims;
using System.Text;
using com.brimedor.Models;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Entities;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Api.Tests;

/// <summary>
/// The real program on a database of its own, created from the model at start.
/// </summary>
public class TestApp : WebApplicationFactory<Program>
{
    /// <summary>
    /// The "N" format gives 32 hex digits without dashes, so each factory instance (one per test
    /// class through the class fixture) gets its own database and rows never cross between classes.
    /// </summary>
    private readonly string database = "brimedor_test_" + Guid.NewGuid().ToString("N");

    protected override void ConfigureWebHost(Microsoft.AspNetCore.Hosting.IWebHostBuilder builder)
    {
        // UseSetting changes configuration before the host starts, so the program reads this
        // connection string at startup.
        builder.UseSetting("ConnectionStrings:Default", $"Host=127.0.0.1;Port=5432;Database={database};Username=postgres");
    }

    /// <summary>
    /// Resolves T from a fresh scope, so scoped services can be requested here as well as
    /// singletons. The optional callback runs on the instance before it is returned.
    /// </summary>
    public T Service<T>(Action<T> use = null)
    {
        var service = Services.CreateScope().ServiceProvider.GetRequiredService<T>();
        use?.Invoke(service);
        return service;
    }

    /// <summary>
    /// Every call opens a new scope and so a new context with an empty change tracker. Reads
    /// through it therefore see what earlier requests committed rather than cached entities, and
    /// callers dispose it with using.
    /// </summary>
    public BrimedorContext Db() => Services.CreateScope().ServiceProvider.GetRequiredService<BrimedorContext>();

    /// <summary>
    /// A user row, and a client carrying a token for it signed as the program signs its own.
    /// </summary>
    public (User User, HttpClient Client) SignedIn(Role role = Role.USER)
    {
        // The id is also the email's local part, which keeps emails unique across calls.
        var id = Guid.NewGuid().ToString("N");
        var user = new User
        {
            UserId = id, Email = $"{id}@test.local", Firstname = "First", Lastname = "Last", Role = role,
            Password = "", CreatedAt = DateTime.UtcNow
        };
        using (var db = Db())
        {
            db.Users.Add(user);
            // Saved before the client is built, so the row exists by the time any request is made
            // with the token.
            db.SaveChanges();
        }
        return (user, ClientWith(Token(user)));
    }

    /// <summary>
    /// A signed-in user's client and a pending article of theirs, written straight to the database.
    /// </summary>
    public (HttpClient Client, long ArticleId) SignedInWithArticle()
    {
        var (user, client) = SignedIn();
        using var db = Db();
        // The database assigns Id on SaveChanges, which is why article.Id is read only after
        // saving.
        var article = new Article
        {
            Title = "Title", Description = "Text", ProposalId = "p", DescriptionProposition = "d", OwnerId = user.UserId,
            Formats = [], Resources = [], Status = Status.PENDING, CreatedAt = DateTime.UtcNow
        };
        db.Articles.Add(article);
        db.SaveChanges();
        return (client, article.Id);
    }

    public string Token(User user)
    {
        // Signs with the same Secret the program's options carry, using HMAC-SHA256 over the
        // secret's UTF-8 bytes.
        var secret = Services.GetRequiredService<IOptions<AppSettings>>().Value.Secret;
        // The claims are the user id as NameIdentifier, the role enum name as Role, the first name
        // as Name and the email. The token expires one hour after it is minted.
        return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity([
                new Claim(ClaimTypes.NameIdentifier, user.UserId), new Claim(ClaimTypes.Role, user.Role.ToString()),
                new Claim(ClaimTypes.Name, user.Firstname), new Claim(ClaimTypes.Email, user.Email)]),
            Expires = DateTime.UtcNow.AddHours(1),
            SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(secret)), SecurityAlgorithms.HmacSha256)
        });
    }

    /// <summary>
    /// A SignalR socket signed in as the user, past its handshake.
    /// </summary>
    public async Task<WebSocket> Socket(User user)
    {
        // The token travels as the access_token query parameter, not a header, on the in-memory
        // test server's socket path.
        var socket = await Server.CreateWebSocketClient().ConnectAsync(new Uri(Server.BaseAddress, $"socket?access_token={Token(user)}"), default);
        // This is the SignalR handshake asking for JSON protocol version 1, ended by the 0x1E
        // record separator that closes every SignalR JSON message.
        await socket.SendAsync(Encoding.UTF8.GetBytes("{\"protocol\":\"json\",\"version\":1}\u001e"), WebSocketMessageType.Text, true, default);
        // The server's handshake reply is read and dropped, so the caller's first Receive gets the
        // first real message.
        await Receive(socket);
        return socket;
    }

    /// <summary>
    /// Returns what a single receive delivers, up to 4096 bytes decoded as UTF-8. Any later
    /// fragment of the same message is left for the next call.
    /// </summary>
    public static async Task<string> Receive(WebSocket socket)
    {
        var buffer = new byte[4096];
        // The 5000 ms cancellation makes a silent server fail the test instead of hanging it.
        var result = await socket.ReceiveAsync(buffer, new CancellationTokenSource(5000).Token);
        return Encoding.UTF8.GetString(buffer, 0, result.Count);
    }

    public HttpClient ClientWith(string token)
    {
        var client = CreateClient();
        // A null token yields an anonymous client.
        if (token != null) client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }
}

public static class HttpExtensions
{
    /// <summary>
    /// Newtonsoft writes the property names of anonymous objects exactly as they are spelled.
    /// </summary>
    public static StringContent Json(object body) => new(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

    /// <summary>
    /// The wrapped answer, with its status code checked.
    /// </summary>
    public static async Task<JObject> Wrapped(this Task<HttpResponseMessage> call, int status = 200)
    {
        var response = await call;
        var text = await response.Content.ReadAsStringAsync();
        // The failure message carries the status and raw body, so a failing test shows the
        // server's answer.
        Xunit.Assert.True((int)response.StatusCode == status, $"{(int)response.StatusCode}: {text}");
        var body = JObject.Parse(text);
        // The envelope's own statusCode must equal the HTTP status, e.g. a 400 response must carry
        // statusCode 400.
        Xunit.Assert.Equal(status, body.Value<int>("statusCode"));
        return body;
    }

    public static Task<HttpResponseMessage> PostJson(this HttpClient client, string url, object body) => client.PostAsync(url, Json(body));

    public static Task<HttpResponseMessage> PutJson(this HttpClient client, string url, object body) => client.PutAsync(url, Json(body));
}
