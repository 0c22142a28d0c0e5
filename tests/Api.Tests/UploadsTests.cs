using System.Diagnostics;
using Com.Brimedor.Domains;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Exceptions;
using Com.Brimedor.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Api.Tests;

public class UploadsTests(TestApp app) : IClassFixture<TestApp>
{
    private static readonly string Media = Directory.CreateTempSubdirectory("uploads").FullName;

    [Fact]
    public async Task VideoAudioAndDocumentAreStoredAndMediaBecomePlayableHls()
    {
        var (user, id) = Article();
        var request = new UploadFilesRequest
        {
            Formats = ["VIDEO", "AUDIO", "DOCUMENT"],
            Files = [Part(Make("clip.mp4")), Part(Make("voice.mp3")), Part(FileOf("paper.pdf", "%PDF-1.4"u8.ToArray()))]
        };

        await Domain().UploadFiles(user, id, request);

        var article = app.Db().Articles.Include(a => a.ArticleDocuments).Single(a => a.Id == id);
        await AssertPlayable(article.VideoUrl);
        await AssertPlayable(article.AudioUrl);
        Assert.Equal(["clip.mp4", "voice.mp3", "paper.pdf"], article.ArticleDocuments.OrderBy(d => d.Id).Select(d => d.Name));
        var pdf = await app.CreateClient().GetByteArrayAsync("/" + article.ArticleDocuments.Single(d => d.Name == "paper.pdf").Path);
        Assert.Equal("%PDF-1.4"u8.ToArray(), pdf);
    }

    [Fact]
    public async Task PartsSentOutOfOrderAreJoinedByTheirNumber()
    {
        var (user, id) = Article();
        var bytes = await File.ReadAllBytesAsync(Make("whole.mp4"));
        var third = bytes.Length / 3;
        var parts = new[] { bytes[..third], bytes[third..(2 * third)], bytes[(2 * third)..] };

        foreach (var number in new[] { 10, 8, 9 })
            await Domain().UploadOnebyOneFiles(user, id, new UploadArticleFilesByPartRequest { Formats = "VIDEO", File = FileOf($"whole_{number}.chunk", parts[number - 8]) });
        await Domain().ConcatFile(user, id, new ConcatFileRequest { Formats = "VIDEO", Extension = "mp4" });

        await AssertPlayable(app.Db().Articles.Single(a => a.Id == id).VideoUrl);
    }

    [Fact]
    public async Task MismatchedOrMissingUploadsAreRefused()
    {
        var (user, id) = Article();
        var pdf = Part(FileOf("paper.pdf", [1]));

        await Assert.ThrowsAsync<BadRequestException>(() => Domain().UploadFiles(user, id, new UploadFilesRequest { Formats = ["VIDEO"], Files = [pdf] }));
        await Assert.ThrowsAsync<BadRequestException>(() => Domain().UploadFiles(user, id, new UploadFilesRequest { Formats = ["DOCUMENT", "DOCUMENT"], Files = [pdf] }));
        await Assert.ThrowsAsync<BadRequestException>(() => Domain().UploadOnebyOneFiles(user, id, new UploadArticleFilesByPartRequest { Formats = "VIDEO", File = FileOf("clip.chunk", [1]) }));
        await Assert.ThrowsAsync<BadRequestException>(() => Domain().ConcatFile(user, id, new ConcatFileRequest { Formats = "VIDEO", Extension = "mp4" }));
        await Assert.ThrowsAsync<NotFoundException>(() => Domain().UploadFiles(user, -1, new UploadFilesRequest { Formats = ["DOCUMENT"], Files = [pdf] }));
        Assert.Empty(app.Db().Documents.Where(d => d.ArticleId == id));
    }

    private PublicationDomain Domain() => app.Service<PublicationDomain>();

    private (UserIdentity User, long Id) Article()
    {
        var (user, _) = app.SignedIn();
        using var db = app.Db();
        var article = new Article
        {
            Title = "Film", Description = "d", ProposalId = "p", DescriptionProposition = "d", OwnerId = user.UserId,
            Formats = [Format.VIDEO], Resources = [], Status = Status.PENDING
        };
        db.Articles.Add(article);
        db.SaveChanges();
        if (Directory.Exists($"Stream_{article.Id}")) Directory.Delete($"Stream_{article.Id}", true);
        return (new UserIdentity { UserId = user.UserId, Role = user.Role }, article.Id);
    }

    private async Task AssertPlayable(string url)
    {
        Assert.StartsWith("http://127.0.0.1:5000/Documents/", url);
        var client = app.CreateClient();
        var playlist = await client.GetStringAsync(new Uri(url).AbsolutePath);
        var segment = playlist.Split('\n').First(line => line.EndsWith(".ts"));
        var bytes = await client.GetByteArrayAsync(new Uri(new Uri(url), segment).AbsolutePath);
        Assert.StartsWith("#EXTM3U", playlist);
        Assert.NotEmpty(bytes);
    }

    /// <summary>
    /// A one-second clip (video with sound for .mp4, sound alone otherwise) made by ffmpeg.
    /// </summary>
    private static string Make(string name)
    {
        var path = Path.Combine(Media, name);
        var video = name.EndsWith(".mp4") ? "-f lavfi -i testsrc=duration=1:size=64x48:rate=10 " : "";
        using var ffmpeg = Process.Start("ffmpeg", $"-v error -y {video}-f lavfi -i sine=duration=1 -shortest {path}");
        ffmpeg.WaitForExit();
        return path;
    }

    private static FormFileRequest Part(string path) => Part(FileOf(Path.GetFileName(path), File.ReadAllBytes(path)));

    private static FormFileRequest Part(IFormFile file) => new() { MorceauxFiles = [file], Extension = Path.GetExtension(file.FileName).TrimStart('.') };

    private static IFormFile FileOf(string name, byte[] bytes) => new FormFile(new MemoryStream(bytes), 0, bytes.Length, "File", name);
}
