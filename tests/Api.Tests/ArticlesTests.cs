/*
 * Drives the article workflow end to end through the HTTP API: creation with documents and
 * sources, reading, filtered listing, updates, following, committee votes, paid support,
 * contribution offers, comments with reactions, reports, annotation and upload routes, and the
 * scheduled settlement of overdue articles. Create posts a complete article, and its "data" node
 * supplies ids to the later calls. AddTheme and Change write straight to the database, to set up
 * states the API would not produce, such as an article already approved or created eight days ago.
 * Some tests also open sockets or call services directly to observe pushed messages, notifications
 * and scheduled mails.
 */
using System.Net.Http.Headers;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Services.Impls;
using Com.Brimedor.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Api.Tests;

public class ArticlesTests(TestApp app) : IClassFixture<TestApp>
{
    /// <summary>
    /// Local payment-intent endpoint that the support test calls directly to create and confirm
    /// intents, which the API then checks.
    /// </summary>
    private const string Stripe = "http://127.0.0.1:5102/v1/payment_intents";

    /// <summary>
    /// Posts an article with every optional part filled: two formats, one resource, a cover image
    /// as a data URL, one base64 document and one URL source. It returns the "data" node of the
    /// wrapped response; the theme stays null unless one is given.
    /// </summary>
    private async Task<JToken> Create(HttpClient client, string title, long? themeId = null) =>
        (await client.PostJson("/Articles", new
        {
            title, description = "About " + title, themeId, regime = "CC_BY", formats = new[] { "VIDEO", "ARTICLE" },
            resources = new[] { "Camera" }, proposalId = "p1", descriptionProposition = "why", fundingAmount = 100,
            coverBase64 = "data:image/png;base64,iVBORw0KGgo=",
            documents = new[] { new { name = "plan.txt", contentBase64 = "SGVsbG8=" } },
            sources = new[] { new { name = "ref", sourceUrl = "http://example.org" } }
        }).Wrapped())["data"];

    /// <summary>
    /// Inserts a theme through a short-lived context; the generated Id is filled in by SaveChanges
    /// and returned.
    /// </summary>
    private long AddTheme(string name)
    {
        using var db = app.Db();
        var theme = new Theme { Name = name };
        db.Themes.Add(theme);
        db.SaveChanges();
        return theme.Id;
    }

    /// <summary>
    /// Loads the article, lets the caller mutate it and saves, so tests can reach states that the
    /// API refuses to set.
    /// </summary>
    private void Change(long articleId, Action<Article> change)
    {
        using var db = app.Db();
        change(db.Articles.Find(articleId));
        db.SaveChanges();
    }

    [Fact]
    public async Task ArticlesAreCreatedReadListedUpdatedMovedAndDeleted()
    {
        var themeId = AddTheme("Physique");
        var (owner, client) = app.SignedIn();
        var first = await Create(client, "Quarks", themeId);
        var second = await Create(client, "Leptons");

        // An anonymous client reads the article, so a single article is readable without a token.
        var read = (await app.CreateClient().GetAsync($"/Articles/{first["id"]}").Wrapped())["data"];
        Assert.Equal((owner.UserId, "Physique", "PENDING"), ((string)read["owner"]["userId"], (string)read["theme"]["name"], (string)read["status"]));
        // Formats come back in the order they were sent.
        Assert.Equal(new[] { "VIDEO", "ARTICLE" }, read["formats"].ToObject<string[]>());
        Assert.Equal(("plan.txt", "http://example.org"), ((string)read["documents"][0]["name"], (string)read["sources"][0]["sourceUrl"]));
        // The stored document is served at its returned path to anonymous clients, and its content
        // matches the base64 sent at creation.
        Assert.Equal("Hello", await app.CreateClient().GetStringAsync("/" + read["documents"][0]["path"]));
        Assert.True((await app.CreateClient().GetAsync("/" + read["coverImage"])).IsSuccessStatusCode);

        // All four filters apply together. "quark" matches the title "Quarks" regardless of case,
        // and the second article has no theme, so only one row remains.
        var listed = (await client.GetAsync($"/Articles?OwnerId={owner.UserId}&ThemeId={themeId}&Status=PENDING&Search=quark").Wrapped())["data"];
        Assert.Equal(1, (int)listed["totalRowCount"]);
        Assert.Equal("Quarks", (string)listed["rows"][0]["title"]);

        // The update omits resources, theme and funding, and the later resource filter shows that
        // the second article then no longer carries "Camera".
        await client.PutJson($"/Articles/{second["id"]}", new
        {
            title = "Leptons 2", description = "New", proposalId = "p1", descriptionProposition = "why", formats = new[] { "PODCAST" }, status = "APPROVED"
        }).Wrapped();
        Assert.Equal("APPROVED", (string)(await client.GetAsync($"/Articles/{second["id"]}").Wrapped())["data"]["status"]);
        // With two Resources values an article matches when it has any of them, so "Quarks" with
        // only "Camera" is found. PageSize=1 over one match gives one page.
        var byResource = (await client.GetAsync($"/Articles?OwnerId={owner.UserId}&Resources=Lab&Resources=Camera&PageSize=1").Wrapped())["data"];
        Assert.Equal((1, 1, "Quarks"), ((int)byResource["totalRowCount"], (int)byResource["pageCount"], (string)byResource["rows"][0]["title"]));
        // The update-status route sets a status on its own, and the result replaces the APPROVED
        // set by the full update.
        await client.PutJson($"/Articles/{second["id"]}/update-status", new { status = "PUBLISHED" }).Wrapped();
        var updated = (await client.GetAsync($"/Articles/{second["id"]}").Wrapped())["data"];
        Assert.Equal(("Leptons 2", "PUBLISHED", "PODCAST"), ((string)updated["title"], (string)updated["status"], (string)updated["formats"][0]));

        await client.DeleteAsync($"/Articles/{first["id"]}").Wrapped();
        // After deletion the same read answers 404 in the wrapped format.
        await client.GetAsync($"/Articles/{first["id"]}").Wrapped(404);
        var themes = (await app.CreateClient().GetAsync("/Themes").Wrapped())["data"];
        // The theme list is public and still holds the theme even though its only article was
        // deleted.
        Assert.Contains(themes, t => (string)t["name"] == "Physique");
    }

    [Fact]
    public async Task FollowTogglesTheFollowerRow()
    {
        var article = await Create(app.SignedIn().Client, "Follow me");
        var (follower, client) = app.SignedIn();

        // The first toggle adds the signed-in user as a follower, and the second call removes that
        // row again.
        await client.PostAsync($"/Articles/{article["id"]}/toggle-follow", null).Wrapped();
        var followed = (await client.GetAsync($"/Articles/{article["id"]}").Wrapped())["data"];
        await client.PostAsync($"/Articles/{article["id"]}/toggle-follow", null).Wrapped();

        Assert.Equal(follower.UserId, (string)followed["followers"].Single()["userId"]);
        // No follower row is left for the article once the second toggle has run.
        Assert.False(app.Db().Followers.Any(f => f.ArticleId == (long)article["id"]));
    }

    [Fact]
    public async Task TheCommitteeVotesOnAPendingArticleWithinSevenDaysButNotOnItsOwn()
    {
        var (_, owner) = app.SignedIn();
        var (member, committee) = app.SignedIn(Role.SCIENTIFICCOMMITTEE);
        var (second, secondClient) = app.SignedIn(Role.SCIENTIFICCOMMITTEE);
        // The article is created by a user without a committee role, so both committee members are
        // eligible voters.
        var id = (long)(await Create(owner, "To vote"))["id"];

        // An approval is accepted without a comment and is stored with an empty string as its
        // comment.
        await committee.PostJson($"/Articles/{id}/voter", new { aproved = true }).Wrapped();
        // A refusal without a comment is rejected with 400, and the retry with a comment succeeds.
        await secondClient.PostJson($"/Articles/{id}/voter", new { aproved = false }).Wrapped(400);
        await secondClient.PostJson($"/Articles/{id}/voter", new { aproved = false, comment = "Sources manquantes" }).Wrapped();
        // A member who has already voted cannot vote again on the same article.
        await committee.PostJson($"/Articles/{id}/voter", new { aproved = false, comment = "Encore" }).Wrapped(400);
        // A user without the committee role is refused with 403, and no vote row is created.
        await owner.PostJson($"/Articles/{id}/voter", new { aproved = true }).Wrapped(403);

        var votes = app.Db().Votes.Where(v => v.ArticleId == id).OrderBy(v => v.Id).ToList();
        Assert.Equal(new[] { (true, "", member.UserId), (false, "Sources manquantes", second.UserId) }, votes.Select(v => (v.IsAproved, v.Comment, v.UserId)));

        var done = (long)(await Create(owner, "Done"))["id"];
        // An article that is no longer PENDING cannot receive votes, so this vote gets 400.
        Change(done, a => a.Status = Status.APPROVED);
        await committee.PostJson($"/Articles/{done}/voter", new { aproved = true }).Wrapped(400);

        var late = (long)(await Create(owner, "Late"))["id"];
        // Moving the creation date back eight days puts the article past the seven-day voting
        // window.
        Change(late, a => a.CreatedAt = DateTime.UtcNow.AddDays(-8));
        await committee.PostJson($"/Articles/{late}/voter", new { aproved = true }).Wrapped(403);
        // The vote on the overdue article is refused with 403, yet the article ends up APPROVED,
        // so the overdue article was settled even though it had no votes.
        Assert.Equal(Status.APPROVED, app.Db().Articles.Find(late).Status);
    }

    [Fact]
    public async Task SupportCountsAPaidIntentOnceAndRefusesAnUnpaidOne()
    {
        var (_, client) = app.SignedIn();
        var id = (long)(await Create(client, "Fund me"))["id"];
        using var stripe = new HttpClient();
        stripe.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", "sk_test_standin");
        // Creates an intent of 1250 in the currency's smallest unit and keeps only its id. It is
        // left unconfirmed at first, to check that unpaid intents are refused.
        var intent = (string)JObject.Parse(await (await stripe.PostAsync(Stripe,
            new FormUrlEncodedContent(new Dictionary<string, string> { ["amount"] = "1250", ["currency"] = "eur" }))).Content.ReadAsStringAsync())["id"];

        // The intent exists but has not been paid yet, so support is refused with 400; an id the
        // endpoint does not know is refused the same way.
        await client.PostJson($"/Articles/{id}/support", new { paymentIntentId = intent }).Wrapped(400);
        await client.PostJson($"/Articles/{id}/support", new { paymentIntentId = "pi_unknown" }).Wrapped(400);
        (await stripe.PostAsync($"{Stripe}/{intent}/confirm",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["payment_method"] = "pm_card_visa" }))).EnsureSuccessStatusCode();
        // Only after confirmation with a test payment method does support succeed, and reusing the
        // same intent afterwards gets 400.
        await client.PostJson($"/Articles/{id}/support", new { paymentIntentId = intent }).Wrapped();
        await client.PostJson($"/Articles/{id}/support", new { paymentIntentId = intent }).Wrapped(400);

        using var db = app.Db();
        // The amount of 1250 in minor units is recorded as 12.5, so it is divided by 100. Because
        // the duplicate was refused, it is counted only once.
        Assert.Equal(12.5f, db.Articles.Find(id).FundingCollected);
        Assert.Equal(intent, db.Supporters.Single(s => s.ArticleId == id).StripePaymentId);
    }

    [Fact]
    public async Task ContributionsAreOfferedOnceListedAndSettledOnce()
    {
        var (owner, ownerClient) = app.SignedIn();
        var id = (long)(await Create(ownerClient, "Help wanted"))["id"];
        var (_, alice) = app.SignedIn();
        var (_, bob) = app.SignedIn();
        // Builds an offer for the "Camera" resource with one link and one base64 document; the
        // name feeds both the full name and the email.
        object Offer(string name) => new
        {
            resource = "Camera", fullname = name, email = name + "@mail.test", links = new[] { "http://x" },
            documents = new[] { new { name = "cv.txt", contentBase64 = "SGVsbG8=" } }
        };

        // Opens the owner's socket before any offer is made, so the pushed messages can be read in
        // order.
        var socket = await app.Socket(owner);
        var sockets = app.Services.GetRequiredService<SocketService>().Sockets;
        // Waits until the socket registry maps some connection to the owner's user id; anything
        // sent before that point could miss the socket.
        await NotificationsTests.Until(() => sockets.ContainsValue(owner.UserId) ? "connected" : null);

        await alice.PostJson($"/Articles/{id}/contribute", Offer("Alice")).Wrapped();
        // A contribution offer pushes an OnUserContribute message to the article owner's open
        // socket.
        Assert.Contains("\"target\":\"OnUserContribute\"", await TestApp.Receive(socket));
        await alice.PostJson($"/Articles/{id}/comment", new { comment = "Nice" }).Wrapped();
        Assert.Contains("\"target\":\"OnNewComment\"", await TestApp.Receive(socket));
        await bob.PostJson($"/Articles/{id}/contribute", Offer("Bob")).Wrapped();
        // A second offer from the same user on the same article is refused with 400, so each user
        // may offer only once.
        await alice.PostJson($"/Articles/{id}/contribute", Offer("Alice")).Wrapped(400);
        // Each accepted offer notifies the owner once, which gives two contribution requests.
        Assert.Equal(2, app.Db().Notifications.Count(n => n.ReceiverId == owner.UserId && n.Category == NotificationCategory.CONTRIBUTION_REQUEST));

        // The contribution list is public. PageSize=1 returns one row while the total counts both
        // pending offers, and each row embeds its article.
        var page = (await app.CreateClient().GetAsync($"/contribution?ArticleId={id}&Status=PENDING&PageSize=1").Wrapped())["data"];
        Assert.Equal((2, 1, "Help wanted"), ((int)page["totalRowCount"], page["rows"].Count(), (string)page["rows"][0]["article"]["title"]));
        // Contribution ids are read in insertion order so that ids[0] is the first offer and
        // ids[1] the second.
        var ids = app.Db().Contributors.Where(c => c.ArticleId == id).OrderBy(c => c.Id).Select(c => c.Id).ToList();
        var one = (await app.CreateClient().GetAsync($"/contribution/{ids[0]}").Wrapped())["data"];
        Assert.Equal(("Alice", "PENDING", "cv.txt"), ((string)one["fullname"], (string)one["status"], (string)one["contributorDocuments"][0]["name"]));

        // Only the article owner may settle an offer; the contributor gets 403.
        await alice.PutJson($"/contribution/{ids[0]}/update-status", new { status = "APPROVED" }).Wrapped(403);
        await ownerClient.PutJson($"/contribution/{ids[0]}/update-status", new { status = "APPROVED" }).Wrapped();
        await ownerClient.PutJson($"/contribution/{ids[1]}/update-status", new { status = "REJECTED" }).Wrapped();
        // A settled offer cannot change status again, so rejecting the approved one gets 400.
        await ownerClient.PutJson($"/contribution/{ids[0]}/update-status", new { status = "REJECTED" }).Wrapped(400);
        Assert.Equal(new[] { Status.APPROVED, Status.REJECTED }, app.Db().Contributors.Where(c => c.ArticleId == id).OrderBy(c => c.Id).Select(c => c.Status));
    }

    [Fact]
    public async Task CommentsAreListedLikedDislikedAndDeletedOnlyByTheirAuthor()
    {
        var id = (long)(await Create(app.SignedIn().Client, "Talk"))["id"];
        var (author, client) = app.SignedIn();
        var (_, reader) = app.SignedIn();
        await client.PostJson($"/Articles/{id}/comment", new { comment = "First", sources = new[] { new { name = "s", sourceUrl = "http://s" } } }).Wrapped();
        await client.PostJson($"/Articles/{id}/comment", new { comment = "Second" }).Wrapped();
        var list = (await app.CreateClient().GetAsync($"/Articles/{id}/comment").Wrapped())["data"];
        // Comments are listed newest first, which puts "First" at index 1.
        Assert.Equal(new[] { "Second", "First" }, list.Select(c => (string)c["content"]));
        Assert.Equal((author.UserId, "http://s"), ((string)list[1]["user"]["userId"], (string)list[1]["sources"][0]["sourceUrl"]));
        var first = (long)list[1]["id"];
        // The comment's URL source is stored as a Document row linked to the comment through
        // CommentId.
        Assert.Equal(first, app.Db().Documents.Single(d => d.SourceUrl == "http://s").CommentId);

        // Sends one reaction as the reader and returns the comment's counters and that reader's
        // own reaction state as seen in a fresh listing.
        async Task<(int, int, bool?)> React(bool like)
        {
            await reader.PostJson($"/Articles/{first}/like-dislike-comment", new { isLike = like }).Wrapped();
            var c = (await reader.GetAsync($"/Articles/{id}/comment").Wrapped())["data"].Single(c => (long)c["id"] == first);
            return ((int)c["nbLike"], (int)c["nbDislike"], (bool?)c["isLikedOrDisliked"]);
        }
        // Like gives 1/0/true. A dislike then moves the reaction to 0/1/false, and repeating the
        // same dislike withdraws it, back to 0/0/null.
        Assert.Equal((1, 0, true), await React(true));
        Assert.Equal((0, 1, false), await React(false));
        Assert.Equal((0, 0, null), await React(false));
        // Leaves one like on the comment so that the delete below must also remove a reaction row.
        await React(true);
        // An author may not react to their own comment.
        await client.PostJson($"/Articles/{first}/like-dislike-comment", new { isLike = true }).Wrapped(403);

        // Only the comment's author may delete it, and the deletion also removes its like rows.
        await reader.DeleteAsync($"/Articles/{id}/comment/{first}").Wrapped(403);
        await client.DeleteAsync($"/Articles/{id}/comment/{first}").Wrapped();
        Assert.False(app.Db().Comments.Any(c => c.Id == first));
        Assert.False(app.Db().LikeCommentaires.Any(l => l.CommentId == first));
    }

    [Fact]
    public async Task ReportsAreMadeSettledAndDeleted()
    {
        var id = (long)(await Create(app.SignedIn().Client, "Reported"))["id"];
        var (author, client) = app.SignedIn();
        var (_, moderator) = app.SignedIn(Role.MODERATOR);
        await client.PostJson($"/Articles/{id}/comment", new { comment = "Rude" }).Wrapped();
        var commentId = app.Db().Comments.Single(c => c.ArticleId == id).Id;
        long itemId;
        // The annotation and its item are inserted directly, and the item id is only known after
        // SaveChanges.
        using (var db = app.Db())
        {
            var item = new AnnotationItem { Content = "Wrong", UserId = author.UserId, Status = Status.PENDING };
            db.Annotations.Add(new Annotation { ArticleId = id, AnnotationText = "quark", CreatedBy = author.UserId, AnnotationItems = [item] });
            db.SaveChanges();
            itemId = item.Id;
        }

        // A reason outside the allowed names is refused with 400.
        await moderator.PostJson($"/Articles/{id}/comment/{commentId}/signal", new { raison = "NOPE" }).Wrapped(400);
        await moderator.PostJson($"/Articles/{id}/comment/{commentId}/signal", new { raison = "REASON1", autreRaison = "insulte" }).Wrapped();
        // The same annotation item can be reported twice, and each report is a separate row.
        await moderator.PostJson($"/Articles/{id}/annotation/{itemId}/signal", new { raison = "REASON2" }).Wrapped();
        await moderator.PostJson($"/Articles/{id}/annotation/{itemId}/signal", new { raison = "REASON3" }).Wrapped();
        var reports = app.Db().Signalements.OrderBy(s => s.Id).ToList();
        // Only the comment report carries a CommentId; the two reports on the annotation item
        // leave it null.
        Assert.Equal(new long?[] { commentId, null, null }, reports.Select(s => s.CommentId));
        Assert.All(reports, s => Assert.Equal(ReportingStatus.PENDING, s.Statut));
        // Each report notifies the reported content's author, which gives three notifications.
        Assert.Equal(3, app.Db().Notifications.Count(n => n.ReceiverId == author.UserId));

        // Approve and reject each settle one report, and the third report is deleted; deleting it
        // again gets 404.
        await moderator.PutAsync($"/Articles/signal/{reports[0].Id}/approve", null).Wrapped();
        await moderator.PutAsync($"/Articles/signal/{reports[1].Id}/reject", null).Wrapped();
        await moderator.DeleteAsync($"/Articles/signal/{reports[2].Id}").Wrapped();
        await moderator.DeleteAsync($"/Articles/signal/{reports[2].Id}").Wrapped(404);

        Assert.Equal(new[] { ReportingStatus.APPROVED, ReportingStatus.REJECTED }, app.Db().Signalements.OrderBy(s => s.Id).Select(s => s.Statut));
        // Approving and rejecting each schedule one mail to the author and add one notification,
        // taking the count from 3 to 5. Deleting a report does neither.
        Assert.Equal(2, app.Db().ScheduledMails.Count(m => m.EmailReceivers == author.Email));
        Assert.Equal(5, app.Db().Notifications.Count(n => n.ReceiverId == author.UserId));
    }

    [Fact]
    public async Task AnnotationAndUploadRoutesReachTheirServices()
    {
        var (_, client) = app.SignedIn();
        var (_, reader) = app.SignedIn();
        var anonymous = app.CreateClient();
        var id = (long)(await Create(client, "Annotated"))["id"];
        // Repeats the annotation routes with an article created in this test: an anonymous client
        // adds the first item and a signed-in one adds a second item under the same id and text.
        await anonymous.PostJson($"/Articles/{id}/annotation", new { annotationId = "a-1", annotationText = "Quark gluon", content = "first" }).Wrapped();
        await client.PostJson($"/Articles/{id}/annotation", new { annotationId = "a-1", annotationText = "Quark gluon", content = "second" }).Wrapped();

        var bySlug = (await anonymous.GetAsync($"/Articles/{id}/annotation?slug=quark-gluon").Wrapped())["data"];
        var byText = (await anonymous.GetAsync($"/Articles/{id}/annotation?text=Quark%20gluon").Wrapped())["data"];
        var all = (await anonymous.GetAsync($"/Articles/{id}/annotation/all").Wrapped())["data"];
        var item = (long)bySlug["annotationItems"].Single(i => (string)i["content"] == "first")["id"];
        await client.PutJson($"/Articles/{id}/annotation/{item}", new { content = "changed" }).Wrapped();
        await client.PutJson($"/Articles/{id}/annotation/{item}/update-status", new { status = "APPROVED" }).Wrapped();
        await reader.PostJson($"/Articles/{item}/like-dislike-annotationitem", new { isLike = true }).Wrapped();
        var byId = (await reader.GetAsync($"/Articles/{id}/annotation/{bySlug["id"]}").Wrapped())["data"]["annotationItems"].Single(i => (long)i["id"] == item);

        // Slug and text lookups return the same annotation, and the article has one annotation
        // holding two items.
        Assert.Equal(((long)bySlug["id"], 1), ((long)byText["id"], (int)all["totalRowCount"]));
        Assert.Equal(("changed", "APPROVED", 1), ((string)byId["content"], (string)byId["status"], (int)byId["nbLike"]));
        await client.DeleteAsync($"/Articles/{id}/annotation/item/{item}").Wrapped();
        // After the "first" item is deleted the annotation keeps exactly one item; deleting the
        // annotation itself then makes its id answer 404.
        Assert.Single((await anonymous.GetAsync($"/Articles/{id}/annotation/{bySlug["id"]}").Wrapped())["data"]["annotationItems"]);
        await client.DeleteAsync($"/Articles/{id}/annotation/{bySlug["id"]}").Wrapped();
        await anonymous.GetAsync($"/Articles/{id}/annotation/{bySlug["id"]}").Wrapped(404);

        // The upload takes a multipart form whose "Formats" field and "Files" part are bound by
        // name. The uploaded file then shows up among the article's documents, and its path serves
        // the original bytes.
        var form = new MultipartFormDataContent { { new StringContent("DOCUMENT"), "Formats" }, { new ByteArrayContent("%PDF-1.4"u8.ToArray()), "Files", "paper.pdf" } };
        await client.PutAsync($"/Articles/upload/{id}", form).Wrapped();
        var documents = (await anonymous.GetAsync($"/Articles/{id}").Wrapped())["data"]["documents"];
        Assert.Equal("%PDF-1.4", await anonymous.GetStringAsync("/" + documents.Single(d => (string)d["name"] == "paper.pdf")["path"]));
    }

    [Fact]
    public async Task OverdueArticlesAreSettledFromTheirVotesAndTheCommitteeIsRemindedOnce()
    {
        var (owner, client) = app.SignedIn();
        var (member, _) = app.SignedIn(Role.SCIENTIFICCOMMITTEE);
        var (idle, _) = app.SignedIn(Role.SCIENTIFICCOMMITTEE);
        var rejected = (long)(await Create(client, "Rejected"))["id"];
        var silent = (long)(await Create(client, "Silent"))["id"];
        var open = (long)(await Create(client, "Open"))["id"];
        using (var db = app.Db())
        {
            // ExecuteUpdate runs at once in the database, outside the change tracker, while the
            // added votes are only written by SaveChanges below.
            db.Users.Where(u => u.UserId == member.UserId || u.UserId == idle.UserId).ExecuteUpdate(u => u.SetProperty(x => x.VoteEnabled, true));
            db.Votes.AddRange(new Vote { ArticleId = rejected, UserId = member.UserId, IsAproved = false, Comment = "non" },
                new Vote { ArticleId = open, UserId = member.UserId, IsAproved = true, Comment = "" });
            // Only the rejected and silent articles are moved past the seven-day window, so the
            // open article stays inside it and must remain PENDING.
            db.Articles.Where(a => a.Id == rejected || a.Id == silent).ExecuteUpdate(a => a.SetProperty(x => x.CreatedAt, DateTime.UtcNow.AddDays(-8)));
            db.SaveChanges();
        }

        // The status job settles each overdue article from its votes: one refusal gives REJECTED,
        // and no votes at all gives APPROVED.
        await app.Service<IArticleService>().UpdateProjectStatusAfter7Days();
        await app.Service<IArticleService>().CreateVotingReminderNotification();
        // The reminder job runs twice, and the counts below show that the second run adds nothing
        // once RemindVotingSent is set.
        await app.Service<IArticleService>().CreateVotingReminderNotification();

        using var check = app.Db();
        Assert.Equal(new[] { Status.REJECTED, Status.APPROVED, Status.PENDING },
            new[] { rejected, silent, open }.Select(a => check.Articles.Find(a).Status));
        // The owner gets one notification and one mail for each of the two settled articles.
        Assert.Equal(2, check.Notifications.Count(n => n.ReceiverId == owner.UserId && n.ArticleId != open));
        Assert.Equal(2, check.ScheduledMails.Count(m => m.EmailReceivers == owner.Email));
        Assert.True(check.Articles.Find(open).RemindVotingSent);
        // Each committee member and the owner get exactly one reminder for the open article,
        // including the member who has already voted.
        Assert.Equal((1, 1, 1), (check.Notifications.Count(n => n.ReceiverId == idle.UserId && n.ArticleId == open),
            check.Notifications.Count(n => n.ReceiverId == member.UserId && n.ArticleId == open),
            check.Notifications.Count(n => n.ReceiverId == owner.UserId && n.ArticleId == open)));
        Assert.True(check.ScheduledMails.Any(m => m.EmailReceivers == idle.Email && m.Subject == "Rappel de votation"));
    }
}
