/*
 * Checks the plumbing shared by all endpoints: adding and listing resources, refusing calls that
 * carry no token, and refusing bodies that cannot be bound, each answered in the wrapped format
 * with hasError set. Request validation is also exercised directly through data annotations, with
 * no HTTP involved: status names must belong to the enum, every entry of a status list is checked,
 * and a document needs exactly one of a URL or base64 content.
 */
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Models.Request;
using Xunit;

namespace Api.Tests;

public class FoundationTests(TestApp app) : IClassFixture<TestApp>
{
    [Fact]
    public async Task ResourcesAreAddedAndListedOnTheCreatedSchema()
    {
        var (_, client) = app.SignedIn();

        // Adding a resource answers with the full list of resource labels, which must contain the
        // new one.
        var added = await client.PostJson("/Resources", new { label = "Camera" }).Wrapped();
        var listed = await client.GetAsync("/Resources").Wrapped();

        Assert.Contains("Camera", added["data"]!.ToObject<List<string>>());
        Assert.Contains("Camera", listed["data"]!.ToObject<List<string>>());
    }

    [Fact]
    public async Task CallsWithoutTokenAreRefusedWrapped()
    {
        // An anonymous client gets 401, and the body is still the wrapped format with hasError
        // set.
        var body = await app.CreateClient().PostJson("/Resources", new { label = "Camera" }).Wrapped(401);

        Assert.True(body.Value<bool>("hasError"));
    }

    [Fact]
    public void EnumNamesAndExclusiveSourcesAreValidated()
    {
        var wrongEnum = Validate(new UpdateStatusRequest { Status = "NOPE" });
        var rightEnum = Validate(new UpdateStatusRequest { Status = "APPROVED" });
        // One unknown name in the status list is enough to fail validation.
        var wrongInList = Validate(new ListArticleRequest { Status = ["PENDING", "NOPE"] });
        // A document with both a URL and content is invalid, one with neither is invalid, and only
        // one with exactly one of the two passes.
        var both = Validate(new DocumentRequest { Name = "a", SourceUrl = "http://x", ContentBase64 = "QQ==" });
        var neither = Validate(new DocumentRequest { Name = "a" });
        var one = Validate(new DocumentRequest { Name = "a", SourceUrl = "http://x" });

        Assert.Equal((false, true, false), (wrongEnum, rightEnum, wrongInList));
        Assert.Equal((false, false, true), (both, neither, one));
    }

    [Fact]
    public async Task ABadRequestBodyIsAWrapped400()
    {
        // The caller holds the SUPERADMIN role, so the 400 comes from the unbindable body and not
        // from authorization.
        var (_, client) = app.SignedIn(Role.SUPERADMIN);

        var body = await client.PostJson("/Resources", "not an object").Wrapped(400);

        Assert.True(body.Value<bool>("hasError"));
    }

    /// <summary>
    /// Runs the data-annotation validators on the object; passing true also checks every property
    /// attribute, not just required ones, and errors are collected into a throwaway list.
    /// </summary>
    private static bool Validate(object request)
    {
        var context = new System.ComponentModel.DataAnnotations.ValidationContext(request);
        return System.ComponentModel.DataAnnotations.Validator.TryValidateObject(request, context, [], true);
    }
}
