using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Exceptions;
using Com.Brimedor.Models;
using Com.Brimedor.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Api.Tests;

public class AnnotationsTests(TestApp app) : IClassFixture<TestApp>
{
    private IAnnotationService Service() => app.Service<IAnnotationService>();

    private (UserIdentity User, long ArticleId) Article()
    {
        var (user, _) = app.SignedIn();
        using var db = app.Db();
        var article = new Article
        {
            Title = "Title", Description = "Text", ProposalId = "p", DescriptionProposition = "d", OwnerId = user.UserId,
            Formats = [], Resources = [], CreatedAt = DateTime.UtcNow
        };
        db.Articles.Add(article);
        db.SaveChanges();
        return (new UserIdentity { UserId = user.UserId, Role = user.Role }, article.Id);
    }

    private static CreateAnnotationRequest Item(string id, string text, string content) => new()
    {
        AnnotationId = id, AnnotationText = text, Content = content,
        Sources = [new DocumentRequest { Name = "source", SourceUrl = "http://example.org/" + content }]
    };

    [Fact]
    public async Task AnnotationsAreCreatedReadUpdatedLikedAndDeleted()
    {
        var (user, articleId) = Article();
        await Service().CreateOrAddItem(user, articleId, Item("a-1", "Été à Paris!", "first"));
        await Service().CreateOrAddItem(user, articleId, Item("a-1", "Été à Paris!", "second"));
        await Service().CreateOrAddItem(user, articleId, Item("b-2", "Other words", "third"));
        await Service().CreateOrAddItem(user, articleId, Item("b-2", "Other words", "fourth"));

        var bySlug = await Service().GetBySlug(user, articleId, "ete-a-paris");
        var byText = await Service().GetByText(user, articleId, "Other words");
        var byId = await Service().GetById(user, bySlug.Id);
        var page = await Service().GetAll(user, articleId, new ListAnnotationRequest { Search = "Other" });
        var all = await Service().GetAll(user, articleId, new ListAnnotationRequest());

        Assert.Equal(["first", "second"], byId.AnnotationItems.Select(i => i.Content).Order());
        Assert.Equal(["fourth", "third"], byText.AnnotationItems.Select(i => i.Content).Order());
        Assert.Equal(("PENDING", "source", user.UserId), (byId.AnnotationItems[0].Status, byId.AnnotationItems[0].Sources.Single().Name, byId.Creator.UserId));
        Assert.Equal((byText.Id, 1, 2), (page.Rows.Single().Id, page.TotalRowCount, all.TotalRowCount));

        var item = byId.AnnotationItems.Single(i => i.Content == "first").Id;
        await Service().UpdateItem(user, item, new UpdateAnnotationItemRequest { Content = "changed" });
        await Service().UpdateItemStatus(user, item, new UpdateAnnotationItemStatusRequest { Status = "APPROVED" });
        await Service().LikeOrDislikeAnnotationItem(user, item, true);
        var liked = (await Service().GetById(user, byId.Id)).AnnotationItems.Single(i => i.Id == item);
        await Service().LikeOrDislikeAnnotationItem(user, item, false);
        var disliked = (await Service().GetById(user, byId.Id)).AnnotationItems.Single(i => i.Id == item);

        Assert.Equal(("changed", "APPROVED", 1, 0, true), (liked.Content, liked.Status, liked.NbLike, liked.NbDislike, liked.IsLikedOrDisliked));
        Assert.Equal((0, 1, false), (disliked.NbLike, disliked.NbDislike, disliked.IsLikedOrDisliked));

        await Service().DeleteItem(user, item);
        await Service().Delete(user, byText.Id);

        using var db = app.Db();
        Assert.Equal(["second"], db.AnnotationItems.Where(i => i.Annotation.ArticleId == articleId).Select(i => i.Content));
        Assert.Equal(1, await db.Annotations.CountAsync(a => a.ArticleId == articleId));
    }

    [Fact]
    public async Task ASecondLikeRemovesTheFirst()
    {
        var (user, articleId) = Article();
        await Service().CreateOrAddItem(user, articleId, Item("c-3", "Liked", "item"));
        var item = (await Service().GetByText(user, articleId, "Liked")).AnnotationItems.Single().Id;

        await Service().LikeOrDislikeAnnotationItem(user, item, true);
        await Service().LikeOrDislikeAnnotationItem(user, item, true);

        var read = (await Service().GetByText(user, articleId, "Liked")).AnnotationItems.Single();
        Assert.Equal((0, 0), (read.NbLike, read.NbDislike));
    }

    [Fact]
    public async Task UnknownIdsSlugsAndTextsAreNotFound()
    {
        var (user, articleId) = Article();

        await Assert.ThrowsAsync<NotFoundException>(() => Service().GetBySlug(user, articleId, "nothing-here"));
        await Assert.ThrowsAsync<NotFoundException>(() => Service().GetByText(user, articleId, "Nothing here"));
        await Assert.ThrowsAsync<NotFoundException>(() => Service().GetById(user, 999999));
        await Assert.ThrowsAsync<NotFoundException>(() => Service().DeleteItem(user, 999999));
        await Assert.ThrowsAsync<NotFoundException>(() => Service().CreateOrAddItem(user, 999999, Item("d", "x", "y")));
    }
}
