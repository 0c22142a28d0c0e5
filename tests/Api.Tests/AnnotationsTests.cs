/*
 * Creates, reads, updates, likes and deletes annotations on an article through the HTTP API, then
 * checks the database directly. Items posted with the same annotation id and text join one
 * annotation, whichever client posts them. That annotation can then be looked up by a slug derived
 * from its text, by the exact text, by its id, or in a paged list. Each test gets a signed-in
 * client and its own article from the shared fixture, so only that article's rows are asserted on.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Api.Tests;

public class AnnotationsTests(TestApp app) : IClassFixture<TestApp>
{
    /// <summary>
    /// Raw bytes uploaded as a base64 file source; the download check later compares them byte for
    /// byte with what the server returns.
    /// </summary>
    private static readonly byte[] Note = [0, 255, 1, 128];

    /// <summary>
    /// Posts one annotation item with two sources: a URL that ends in the item's content, so each
    /// item's source can be told apart, and a file whose bytes come from Note. The response body is
    /// awaited through Wrapped and returned as a JObject.
    /// </summary>
    private static Task<JObject> Add(HttpClient client, long articleId, string id, string text, string content) =>
        client.PostJson($"/Articles/{articleId}/annotation", new
        {
            annotationId = id, annotationText = text, content, sources = new object[]
            {
                new { name = "source", sourceUrl = "http://example.org/" + content }, new { name = "note.bin", contentBase64 = Convert.ToBase64String(Note) }
            }
        }).Wrapped();

    /// <summary>
    /// Issues a GET and returns only the "data" member of the wrapped response.
    /// </summary>
    private static async Task<JToken> Read(HttpClient client, string url) => (await client.GetAsync(url).Wrapped())["data"];

    [Fact]
    public async Task AnnotationsAreCreatedReadUpdatedLikedAndDeleted()
    {
        var (client, articleId) = app.SignedInWithArticle();
        var url = $"/Articles/{articleId}/annotation";
        // The first two calls share id "a-1" and the same text, so both items land under one
        // annotation. The next two share "b-2" and give a second annotation holding "third" and
        // "fourth".
        await Add(client, articleId, "a-1", "Été à Paris!", "first");
        await Add(client, articleId, "a-1", "Été à Paris!", "second");
        // An anonymous client is accepted here, so adding an annotation item does not require a
        // signed-in user.
        await Add(app.CreateClient(), articleId, "b-2", "Other words", "third");
        await Add(client, articleId, "b-2", "Other words", "fourth");

        // The slug "ete-a-paris" finds the annotation whose text is "Été à Paris!", so lookup by
        // slug matches the lower-cased text with accents and punctuation dropped.
        var bySlug = await Read(client, $"{url}?slug=ete-a-paris");
        var byText = await Read(client, $"{url}?text=Other%20words");
        var page = await Read(client, $"{url}/all?Search=Other&Page=1&PageSize=5");
        var all = await Read(client, $"{url}/all");
        var first = bySlug["annotationItems"].Single(i => (string)i["content"] == "first");

        // Order() sorts the contents before comparing, because the response order of items is not
        // what is under test.
        Assert.Equal(["fourth", "third"], byText["annotationItems"].Select(i => (string)i["content"]).Order());
        var sources = first["sources"].ToDictionary(s => (string)s["name"]);
        // A new item starts PENDING, keeps its URL source, and has a null isLikedOrDisliked while
        // nobody has reacted to it.
        Assert.Equal(("PENDING", "http://example.org/first", null), ((string)first["status"], (string)sources["source"]["sourceUrl"], (bool?)first["isLikedOrDisliked"]));
        Assert.Equal(Note, await client.GetByteArrayAsync("/" + sources["note.bin"]["path"]));
        // Search=Other matches only the "b-2" annotation, so the page holds that single row. The
        // unfiltered list counts the two annotations, not the four items.
        Assert.Equal(((long)byText["id"], 1, 2), ((long)page["rows"].Single()["id"], (int)page["totalRowCount"], (int)all["totalRowCount"]));
        Assert.NotNull(bySlug["creator"]["userId"]);

        var item = (long)first["id"];
        await client.PutJson($"{url}/{item}", new { content = "changed" }).Wrapped();
        await client.PutJson($"{url}/{item}/update-status", new { status = "APPROVED" }).Wrapped();
        // The like route takes the annotation item's id in the position where the other routes put
        // an article id.
        await client.PostJson($"/Articles/{item}/like-dislike-annotationitem", new { isLike = true }).Wrapped();
        var liked = (await Read(client, $"{url}/{bySlug["id"]}"))["annotationItems"].Single(i => (long)i["id"] == item);
        // Disliking after a like moves the reaction, so the counts go from 1/0 to 0/1 rather than
        // 1/1, and isLikedOrDisliked turns false.
        await client.PostJson($"/Articles/{item}/like-dislike-annotationitem", new { isLike = false }).Wrapped();
        var disliked = (await Read(client, $"{url}/{bySlug["id"]}"))["annotationItems"].Single(i => (long)i["id"] == item);

        Assert.Equal(("changed", "APPROVED", 1, 0, true), ((string)liked["content"], (string)liked["status"], (int)liked["nbLike"], (int)liked["nbDislike"], (bool)liked["isLikedOrDisliked"]));
        Assert.Equal((0, 1, false), ((int)disliked["nbLike"], (int)disliked["nbDislike"], (bool)disliked["isLikedOrDisliked"]));

        await client.DeleteAsync($"{url}/item/{item}").Wrapped();
        // This like gives the "b-2" item a reaction row just before its annotation is deleted, so
        // the deletion must also succeed when reactions exist.
        await client.PostJson($"/Articles/{byText["annotationItems"][0]["id"]}/like-dislike-annotationitem", new { isLike = true }).Wrapped();
        await client.DeleteAsync($"{url}/{byText["id"]}").Wrapped();

        using var db = app.Db();
        // After one item is deleted and the whole "b-2" annotation is removed, only the untouched
        // "second" item and its annotation remain.
        Assert.Equal(["second"], db.AnnotationItems.Where(i => i.Annotation.ArticleId == articleId).Select(i => i.Content));
        Assert.Equal(1, await db.Annotations.CountAsync(a => a.ArticleId == articleId));
    }

    [Fact]
    public async Task ASecondLikeRemovesTheFirst()
    {
        var (client, articleId) = app.SignedInWithArticle();
        await Add(client, articleId, "c-3", "Liked", "item");
        // The created item's id is read back through the text lookup, since the add response is
        // not used for it.
        var item = (await Read(client, $"/Articles/{articleId}/annotation?text=Liked"))["annotationItems"].Single()["id"];

        await client.PostJson($"/Articles/{item}/like-dislike-annotationitem", new { isLike = true }).Wrapped();
        // A second like from the same user withdraws the first instead of adding another, which
        // leaves both counters at zero.
        await client.PostJson($"/Articles/{item}/like-dislike-annotationitem", new { isLike = true }).Wrapped();

        var read = (await Read(client, $"/Articles/{articleId}/annotation?text=Liked"))["annotationItems"].Single();
        Assert.Equal((0, 0), ((int)read["nbLike"], (int)read["nbDislike"]));
    }

    [Fact]
    public async Task UnknownIdsSlugsTextsAndStatusNamesAreRefusedWrapped()
    {
        var (client, articleId) = app.SignedInWithArticle();
        var url = $"/Articles/{articleId}/annotation";
        await Add(client, articleId, "d-4", "Known", "item");
        var item = (await Read(client, $"{url}?text=Known"))["annotationItems"].Single()["id"];

        // Each unknown slug, text, annotation id, item id or article id answers 404 in the wrapped
        // format. A status name outside the enum is refused with 400 instead.
        await client.GetAsync($"{url}?slug=nothing-here").Wrapped(404);
        await client.GetAsync($"{url}?text=Nothing%20here").Wrapped(404);
        await client.GetAsync($"{url}/999999").Wrapped(404);
        await client.PutJson($"{url}/999999", new { content = "x" }).Wrapped(404);
        await client.DeleteAsync($"{url}/item/999999").Wrapped(404);
        await client.PostJson("/Articles/999999/like-dislike-annotationitem", new { isLike = true }).Wrapped(404);
        await client.PostJson("/Articles/999999/annotation", new { annotationId = "e", annotationText = "x", content = "y" }).Wrapped(404);
        await client.PutJson($"{url}/{item}/update-status", new { status = "NOPE" }).Wrapped(400);
    }
}
