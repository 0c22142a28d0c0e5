/*
 * Shared parts of UserService: issuing bearer tokens, password reset tokens, mail queuing and
 * calls to the MPC key service. A reset takes two steps: SendPasswordToken saves a token valid one
 * day and mails it, and UseResetToken later finds it unused and unexpired and marks it used,
 * leaving the save to its caller. One static HttpClient serves every MPC call across the scoped
 * instances.
 */
using System.Security.Claims;
using System.Text;
using com.brimedor.Models;
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Entities;
using Com.Brimedor.Infrastructure;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Request;
using Com.Brimedor.Services.Interfaces;
using Com.Brimedor.Utils;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;

namespace Com.Brimedor.Services.Impls;

public partial class UserService
{
    /// <summary>
    /// Static, so all instances reuse one client and its connections.
    /// </summary>
    private static readonly HttpClient MpcClient = new();

    private readonly BrimedorContext db;
    private readonly IMailingService _mailingService;
    private readonly AppSettings _settings;
    private readonly EncryptionUtility _encryptionUtility;

    public UserService(BrimedorContext context, IMailingService mailingService, IOptions<AppSettings> settings)
    {
        db = context;
        _mailingService = mailingService;
        _settings = settings.Value;
        // Each instance builds its own encryption utility from the configured key.
        _encryptionUtility = new EncryptionUtility(_settings.EncryptionKey);
    }

    public async Task<UserDto> GetCurrentUser(UserIdentity user)
    {
        return await GetUserById(user.UserId);
    }

    /// <summary>
    /// The bearer token of the user: NameIdentifier, Role, Name and Email, signed with the settings' secret.
    /// </summary>
    private string GetJwt(User user)
    {
        // Null first names or emails become empty claims; the token expires after seven days and
        // is signed with HMAC-SHA256 using the same secret that Program validates with.
        return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity([
                new Claim(ClaimTypes.NameIdentifier, user.UserId), new Claim(ClaimTypes.Role, user.Role.ToString()),
                new Claim(ClaimTypes.Name, user.Firstname ?? ""), new Claim(ClaimTypes.Email, user.Email ?? "")]),
            Expires = DateTime.UtcNow.AddDays(7),
            SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_settings.Secret)), SecurityAlgorithms.HmacSha256)
        });
    }

    /// <summary>
    /// The reset token, unused and unexpired, now marked used (saved with the caller's changes).
    /// </summary>
    private async Task<PasswordResetToken> UseResetToken(string token)
    {
        // SingleOrDefault throws if two valid rows carry the same token.
        var resetToken = await db.PasswordResetTokens
            .SingleOrDefaultAsync(t => t.Token == token && !t.IsUsed && t.ExpirationDateTime > DateTime.UtcNow);
        // This is reported as 400, the default status of BadHttpRequestException, which the
        // wrapper reads.
        if (resetToken == null) throw new BadHttpRequestException("Invalid or expired token");

        // Not saved here; the token stays usable until the caller saves its changes.
        resetToken.IsUsed = true;
        return resetToken;
    }

    /// <summary>
    /// Stores a new reset token for the user, valid one day, and queues the mail carrying it.
    /// </summary>
    private async Task SendPasswordToken(User user, MailContentDto content)
    {
        var resetToken = new PasswordResetToken
        {
            UserId = user.UserId,
            Token = Infrastructure.Helpers.Utils.GenerateRandomToken(),
            ExpirationDateTime = DateTime.UtcNow.AddDays(1)
        };
        db.PasswordResetTokens.Add(resetToken);
        // The token is saved before the mail is queued, so a mailed token is always stored.
        await db.SaveChangesAsync();

        // The caller's content object is changed: the token is added on a new line.
        content.Content += $"\n{resetToken.Token}";
        await QueueMail(user.Email, content);
    }

    private async Task QueueMail(string receivers, MailContentDto content)
    {
        await _mailingService.InsertNewMail(new ScheduledMailCreateRequest
        {
            Subject = content.Subject,
            Content = content.Content,
            EmailReceivers = receivers,
            Language = Constants.DEFAULT_LANGUAGE
        });
    }

    /// <summary>
    /// Posts the request to the MPC key service; a refusal there is a bad request here.
    /// </summary>
    private async Task<T> PostMpc<T>(string path, object request)
    {
        // The URL is the configured base, a slash and the path; the body is the request serialized
        // as JSON.
        var response = await MpcClient.PostAsync($"{_settings.MpcUrl}/{path}",
            new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json"));
        var body = await response.Content.ReadAsStringAsync();
        // Any non-success reply becomes a 400 carrying the service's body as its message.
        if (!response.IsSuccessStatusCode) throw new BadHttpRequestException(body);

        return JsonConvert.DeserializeObject<T>(body);
    }
}
