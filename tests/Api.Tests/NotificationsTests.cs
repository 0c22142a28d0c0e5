/*
 * Covers delivery paths outside the article routes: the notification inbox with its read toggle,
 * document upload, download and redirect, the mail job writing into a maildir, and the SignalR
 * socket registry. Mail builds a scheduled mail in progress, and Until polls a condition until it
 * yields a value, so tests can wait on work done in the background. UnreachableSmtpApp derives
 * from the test host and points the mail port at a loopback port with nothing listening while
 * running the mail job every second. UnreachableSmtpTests uses that host to watch the scheduler
 * retry a mail and then mark it failed.
 */
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Entities;
using Com.Brimedor.Infrastructure;
using Com.Brimedor.Services.Impls;
using Com.Brimedor.Services.Interfaces;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Api.Tests;

public class NotificationsTests(TestApp app) : IClassFixture<TestApp>
{
    [Fact]
    public async Task OwnNotificationsAreListedFilteredAndToggledReadAndUnread()
    {
        var (me, client) = app.SignedIn();
        var (other, _) = app.SignedIn();
        // Three notifications are created for two users; only the two addressed to the signed-in
        // user may appear in their list.
        await app.Service<INotificationService>().SaveRange([
            new CreateNotificationRequest { Subject = "Info", Content = "c", Category = NotificationCategory.INFORMATION, ReceiverId = me.UserId, SenderId = other.UserId },
            new CreateNotificationRequest { Subject = "Else", Content = "c", Category = NotificationCategory.INFORMATION, ReceiverId = other.UserId }]);
        await app.Service<INotificationService>().Save(
            new CreateNotificationRequest { Subject = "Project", Content = "c", Category = NotificationCategory.PROJECT, ReceiverId = me.UserId });

        // The list is newest first, so "Project", saved last, comes before "Info". The sender is
        // embedded when one was set.
        var all = (await client.GetAsync("/Notifications").Wrapped())["data"]!;
        var project = (await client.GetAsync("/Notifications?Category=PROJECT").Wrapped())["data"]!["rows"]!.Single();
        // The toggle returns the updated notification: the first call sets readAt and the second
        // clears it again.
        var toggled = (await client.PutAsync($"/Notifications/{project["id"]}/toggle-read", null).Wrapped())["data"]!;
        // IsRead=true returns only the toggled notification while it is marked read.
        var read = (await client.GetAsync("/Notifications?IsRead=true").Wrapped())["data"]!["rows"]!.Single();
        var untoggled = (await client.PutAsync($"/Notifications/{project["id"]}/toggle-read", null).Wrapped())["data"]!;

        Assert.Equal(["Project", "Info"], all["rows"]!.Select(r => (string)r["subject"]));
        Assert.Equal(other.UserId, (string)all["rows"]![1]!["sender"]!["userId"]);
        Assert.Equal((2, "PROJECT"), ((int)all["totalRowCount"], (string)project["category"]));
        Assert.NotNull((DateTime?)toggled["readAt"]);
        Assert.Equal(project["id"], read["id"]);
        Assert.Null((DateTime?)untoggled["readAt"]);
    }

    [Fact]
    public async Task ToggleReadIsRefusedOnAnotherUsersNotificationAndUnknownOnes()
    {
        var (_, client) = app.SignedIn();
        var (other, _) = app.SignedIn();
        await app.Service<INotificationService>().Save(new CreateNotificationRequest { Subject = "Theirs", Content = "c", ReceiverId = other.UserId });
        var id = app.Db().Notifications.Single(n => n.ReceiverId == other.UserId).Id;

        // Toggling someone else's notification gets 403, an unknown id gets 404, and the stored
        // ReadAt stays null.
        await client.PutAsync($"/Notifications/{id}/toggle-read", null).Wrapped(403);
        await client.PutAsync($"/Notifications/{id + 1000}/toggle-read", null).Wrapped(404);

        Assert.Null(app.Db().Notifications.Single(n => n.Id == id).ReadAt);
    }

    [Fact]
    public async Task ADocumentIsUploadedAndFetchedBackAURLOneRedirectsAndAFormWithoutFileRefused()
    {
        var (user, client) = app.SignedIn();
        // Two documents are inserted directly: one with only a URL and one with neither a URL nor
        // stored content.
        var byUrl = new Document { Name = "ref", SourceUrl = "http://example.org/ref", UserId = user.UserId };
        var neither = new Document { Name = "none", UserId = user.UserId };
        using (var db = app.Db())
        {
            db.Documents.AddRange(byUrl, neither);
            db.SaveChanges();
        }
        // This client does not follow redirects, so the 302 and its Location header can be
        // inspected. It reuses the signed-in client's token.
        var unfollowed = app.CreateClient(new() { AllowAutoRedirect = false });
        unfollowed.DefaultRequestHeaders.Authorization = client.DefaultRequestHeaders.Authorization;
        var bytes = Encoding.UTF8.GetBytes("%PDF-1.4 a document");
        var form = new MultipartFormDataContent { { new ByteArrayContent(bytes), "File", "report.pdf" } };

        // The multipart part must be named "File"; the upload returns the stored document with its
        // original name and a path under the document folder.
        var uploaded = (await client.PostAsync("/Commons/document", form).Wrapped())["data"]!;
        var fetched = await client.GetAsync($"/Commons/document/{uploaded["id"]}");

        Assert.Equal("report.pdf", (string)uploaded["name"]);
        Assert.StartsWith(Constants.DOCUMENT_FOLDER + "/", (string)uploaded["path"]);
        Assert.Equal(bytes, await fetched.Content.ReadAsByteArrayAsync());
        await client.GetAsync($"/Commons/document/{(long)uploaded["id"] + 1000}").Wrapped(404);
        // A document holding only a URL is answered with a redirect to that URL, while one with
        // neither URL nor file gets 404.
        var redirect = await unfollowed.GetAsync($"/Commons/document/{byUrl.Id}");
        Assert.Equal((HttpStatusCode.Redirect, "http://example.org/ref"), (redirect.StatusCode, redirect.Headers.Location?.ToString()));
        await client.GetAsync($"/Commons/document/{neither.Id}").Wrapped(404);
        // A form that has fields but no file part is refused with 400.
        await client.PostAsync("/Commons/document", new MultipartFormDataContent { { new StringContent("x"), "Name" } }).Wrapped(400);
    }

    [Fact]
    public async Task ADueMailIsSentIntoTheMaildirAndAFutureOneWaits()
    {
        // A GUID keeps the subject unique in the shared database and in the maildir, so matches
        // cannot come from earlier runs.
        var subject = "Sent " + Guid.NewGuid();
        using (var db = app.Db())
        {
            db.ScheduledMails.AddRange(Mail(subject, DateTime.UtcNow.AddMinutes(-1)), Mail("Later " + subject, DateTime.UtcNow.AddDays(1)));
            db.SaveChanges();
        }

        // Only the mail whose send date has passed is sent; the one due tomorrow stays INPROGRESS.
        await app.Service<IMailFactoryService>().BulkSendMails();

        var mails = app.Db().ScheduledMails.Where(m => m.Subject.EndsWith(subject)).OrderBy(m => m.Id).ToList();
        Assert.Equal((MailStatus.SENT, MailStatus.INPROGRESS), (mails[0].Status, mails[1].Status));
        // Sent mails are written as files into maildir/new under a /tmp directory named
        // brimedor.*, and one of those files must contain the subject.
        Assert.Contains(Directory.GetDirectories("/tmp", "brimedor.*").SelectMany(d => Directory.GetFiles(Path.Combine(d, "maildir", "new"))),
            file => File.ReadAllText(file).Contains(subject));
    }

    [Fact]
    public async Task ASocketIsRecordedWithItsUserReachedAndForgotten()
    {
        var (me, _) = app.SignedIn();
        var sockets = app.Services.GetRequiredService<SocketService>().Sockets;
        var ws = await app.Socket(me);

        // Waits for the hub to record the socket and takes its connection id, which is the key
        // whose value is the user id.
        var connection = await Until(() => sockets.FirstOrDefault(s => s.Value == me.UserId).Key);
        // Sends through the hub context to that single connection, so the socket is reached
        // without going through any API route.
        await app.Services.GetRequiredService<IHubContext<SocketHub>>().Clients.Clients([connection]).SendAsync(Constants.OnNewComment, "payload");
        var pushed = await TestApp.Receive(ws);
        await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, null, default);

        Assert.Contains("\"target\":\"OnNewComment\",\"arguments\":[\"payload\"]", pushed);
        // After the socket closes, the connection must be removed from the registry, and Until
        // fails the test if it is not removed within the time limit.
        await Until(() => sockets.ContainsKey(connection) ? null : "forgotten");
    }

    /// <summary>
    /// Builds an INPROGRESS mail for two receivers that becomes due at the given time.
    /// </summary>
    internal static ScheduledMail Mail(string subject, DateTime due) => new()
    {
        Subject = subject, Content = "<p>Hello</p>", EmailReceivers = "someone@test.local, other@test.local",
        ScheduledSendDate = due, Status = MailStatus.INPROGRESS, CreationDate = DateTime.UtcNow
    };

    /// <summary>
    /// Evaluates value every 50 ms until it returns something non-null or the time runs out; the
    /// condition is checked before each delay, and TimeoutException reports that nothing was found
    /// in time.
    /// </summary>
    internal static async Task<T> Until<T>(Func<T> value, int seconds = 5) where T : class
    {
        for (var end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; await Task.Delay(50))
            if (value() is { } found) return found;
        throw new TimeoutException();
    }
}

/// <summary>
/// The program with no SMTP server answering on its port and the mail job due every second.
/// </summary>
public class UnreachableSmtpApp : TestApp
{
    /// <summary>
    /// Starts a listener on port 0 to get a free loopback port from the system, records that port
    /// as the mail port, and stops the listener again. Connections to the port are then refused
    /// instead of hanging.
    /// </summary>
    protected override void ConfigureWebHost(Microsoft.AspNetCore.Hosting.IWebHostBuilder builder)
    {
        base.ConfigureWebHost(builder);
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        builder.UseSetting("AppSettings:SmtpPort", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
        listener.Stop();
        // This cron expression has six fields, the first for seconds, so the mail job runs every
        // second.
        builder.UseSetting("AppSettings:MailCron", "* * * * * *");
    }
}

/// <summary>
/// Runs against the host whose mail server cannot be reached, where the scheduler keeps retrying
/// due mails on its own.
/// </summary>
public class UnreachableSmtpTests(UnreachableSmtpApp app) : IClassFixture<UnreachableSmtpApp>
{
    [Fact]
    public async Task TheSchedulerRetriesAMailThatCantBeSentAndFailsItAfterThreeAttempts()
    {
        var subject = "Unsendable " + Guid.NewGuid();
        using (var db = app.Db())
        {
            db.ScheduledMails.Add(NotificationsTests.Mail(subject, DateTime.UtcNow));
            db.SaveChanges();
        }

        // Waits up to 20 s for the scheduler to mark the mail FAILED, since attempts only happen
        // on the job's one-second ticks.
        var failed = await NotificationsTests.Until(() => app.Db().ScheduledMails.SingleOrDefault(m => m.Subject == subject && m.Status == MailStatus.FAILED), 20);
        // The extra two seconds give further ticks a chance to run, so the check below shows that
        // a failed mail is not tried again.
        await Task.Delay(2000);

        // Exactly three attempts are recorded, and the failed mail keeps a non-empty log of what
        // went wrong.
        Assert.Equal(3, app.Db().ScheduledMails.Single(m => m.Subject == subject).NumberOfAttempts);
        Assert.False(string.IsNullOrEmpty(failed.Log));
    }
}
