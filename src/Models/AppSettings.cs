/*
 * Settings bound from configuration: signing and encryption keys, public and MPC service URLs,
 * SMTP, Stripe, and three cron strings.
 */
namespace com.brimedor.Models;

/// <summary>
/// The "AppSettings" section of appsettings.json.
/// </summary>
public class AppSettings
{
    public string Secret { get; set; }
    public string EncryptionKey { get; set; }
    public string PublicUrl { get; set; }
    public string MpcUrl { get; set; }
    public string SmtpHost { get; set; }
    public int SmtpPort { get; set; }
    public string SmtpSender { get; set; }
    public string StripeApiKey { get; set; }
    /// <summary>
    /// Passed as the API base of the Stripe client in FinanceArticle.
    /// </summary>
    public string StripeApiBase { get; set; }
    public string MailCron { get; set; }
    public string StatusCron { get; set; }
    public string ReminderCron { get; set; }
}
