/*
 * Drives the article upload endpoints end to end with real media that ffmpeg writes into a
 * temporary directory shared by the class. Each test starts from a fresh pending article owned by
 * a newly signed-in user and sends multipart forms built by Form. It then reads the article back
 * and checks two things. The video and audio URLs must serve an HLS playlist with at least one .ts
 * segment, and documents must be listed and downloadable. Make starts an ffmpeg process, so an
 * ffmpeg executable must be reachable by name.
 */
using System.Diagnostics;
using Xunit;

namespace Api.Tests;

public class UploadsTests(TestApp app) : IClassFixture<TestApp>
{
    /// <summary>
    /// Created once for the class. Clips are written here by name, and ffmpeg's -y overwrites any
    /// earlier one.
    /// </summary>
    private static readonly string Media = Directory.CreateTempSubdirectory("uploads").FullName;

    [Fact]
    public async Task VideoAudioAndDocumentAreStoredAndMediaBecomePlayableHls()
    {
        var (client, id) = Article();
        // Formats repeat their key once per file, and all files share the Files key. The PDF is
        // only its header bytes, not a generated file.
        var form = Form(("Formats", "VIDEO"), ("Formats", "AUDIO"), ("Formats", "DOCUMENT"),
            ("Files", "clip.mp4", Make("clip.mp4")), ("Files", "voice.mp3", Make("voice.mp3")), ("Files", "paper.pdf", "%PDF-1.4"u8.ToArray()));

        await client.PutAsync($"/Articles/upload/{id}", form).Wrapped();

        var article = (await client.GetAsync($"/Articles/{id}").Wrapped())["data"];
        await AssertPlayable((string)article["videoUrl"]);
        await AssertPlayable((string)article["audioUrl"]);
        // All three uploads appear as documents, media included. Ordering the names removes any
        // dependence on the order the server lists them in.
        Assert.Equal(["clip.mp4", "paper.pdf", "voice.mp3"], article["documents"].Select(d => (string)d["name"]).Order());
        // The document path is relative, so "/" is prepended. Fetched anonymously, it must return
        // exactly the bytes that were sent.
        var pdf = await app.CreateClient().GetStringAsync("/" + article["documents"].Single(d => (string)d["name"] == "paper.pdf")["path"]);
        Assert.Equal("%PDF-1.4", pdf);
    }

    [Fact]
    public async Task PartsSentOutOfOrderAreJoinedByTheirNumber()
    {
        var (client, id) = Article();
        var bytes = Make("whole.mp4");
        // Integer division sets the cut points, and the last part takes the remainder, e.g. 10
        // bytes give parts of 3, 3 and 4.
        var third = bytes.Length / 3;
        var parts = new[] { bytes[..third], bytes[third..(2 * third)], bytes[(2 * third)..] };

        // The parts go out as numbers 10, 8, 9, and number - 8 maps them to indexes 2, 0, 1. The
        // number is carried in the chunk file name, and a playable result after concat_file shows
        // the parts were joined in numeric order.
        foreach (var number in new[] { 10, 8, 9 })
            await client.PutAsync($"/Articles/upload_by_part/{id}", Form(("Formats", "VIDEO"), ("File", $"whole_{number}.chunk", parts[number - 8]))).Wrapped();
        await client.PostAsync($"/Articles/concat_file/{id}", Form(("Formats", "VIDEO"), ("Extension", "mp4"))).Wrapped();

        await AssertPlayable((string)(await client.GetAsync($"/Articles/{id}").Wrapped())["data"]["videoUrl"]);
    }

    [Fact]
    public async Task MismatchedOrMissingUploadsAreRefused()
    {
        var (client, id) = Article();
        var pdf = ("Files", "paper.pdf", new byte[] { 1 });

        // The refused cases, in order: a PDF under VIDEO (400), DOCUMENT listed twice for one file
        // (400), and a part name without a _number suffix (400). Then a VIDEO concat with no parts
        // stored (400), a PHOTOS concat (400), and article id 0, which does not exist (404).
        await client.PutAsync($"/Articles/upload/{id}", Form(("Formats", "VIDEO"), pdf)).Wrapped(400);
        await client.PutAsync($"/Articles/upload/{id}", Form(("Formats", "DOCUMENT"), ("Formats", "DOCUMENT"), pdf)).Wrapped(400);
        await client.PutAsync($"/Articles/upload_by_part/{id}", Form(("Formats", "VIDEO"), ("File", "clip.chunk", new byte[] { 1 }))).Wrapped(400);
        await client.PostAsync($"/Articles/concat_file/{id}", Form(("Formats", "VIDEO"), ("Extension", "mp4"))).Wrapped(400);
        await client.PostAsync($"/Articles/concat_file/{id}", Form(("Formats", "PHOTOS"), ("Extension", "png"))).Wrapped(400);
        await client.PutAsync("/Articles/upload/0", Form(("Formats", "DOCUMENT"), pdf)).Wrapped(404);
        // No refused call may leave a Documents row for the article.
        Assert.Empty(app.Db().Documents.Where(d => d.ArticleId == id));
    }

    private (HttpClient Client, long Id) Article()
    {
        var (client, id) = app.SignedInWithArticle();
        // Stream_{id} lives in the working directory while databases are new each run, so ids can
        // repeat. Deleting it keeps chunks left by an earlier run from joining this upload.
        if (Directory.Exists($"Stream_{id}")) Directory.Delete($"Stream_{id}", true);
        return (client, id);
    }

    private async Task AssertPlayable(string url)
    {
        Assert.StartsWith("http://127.0.0.1:5000/Documents/", url);
        var client = app.CreateClient();
        var playlist = await client.GetStringAsync(new Uri(url).AbsolutePath);
        // The first line ending in .ts is taken as a segment and resolved against the playlist
        // URL, so a relative name lands in the playlist's directory.
        var segment = playlist.Split('\n').First(line => line.EndsWith(".ts"));
        var bytes = await client.GetByteArrayAsync(new Uri(new Uri(url), segment).AbsolutePath);
        Assert.StartsWith("#EXTM3U", playlist);
        Assert.NotEmpty(bytes);
    }

    /// <summary>
    /// A one-second clip (video with sound for .mp4, sound alone otherwise) made by ffmpeg.
    /// </summary>
    private static byte[] Make(string name)
    {
        var path = Path.Combine(Media, name);
        // For .mp4 a 64x48, 10 fps test pattern is added as a first input ahead of the sine tone.
        // -shortest ends the output with the shorter input, one second here.
        var video = name.EndsWith(".mp4") ? "-f lavfi -i testsrc=duration=1:size=64x48:rate=10 " : "";
        using var ffmpeg = Process.Start("ffmpeg", $"-v error -y {video}-f lavfi -i sine=duration=1 -shortest {path}");
        // Waiting for exit ensures the file is fully written before it is read.
        ffmpeg.WaitForExit();
        return File.ReadAllBytes(path);
    }

    private static MultipartFormDataContent Form(params object[] fields)
    {
        var form = new MultipartFormDataContent();
        foreach (var field in fields)
            if (field is (string key, string value)) form.Add(new StringContent(value), key);
            else if (field is (string name, string fileName, byte[] bytes)) form.Add(new ByteArrayContent(bytes), name, fileName);
        return form;
    }
}
