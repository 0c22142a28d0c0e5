using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Mappers;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Domains.Models.Response;
using Com.Brimedor.Expressions;
using Com.Brimedor.Helpers;
using Com.Brimedor.Managers;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Enums;
using Com.Brimedor.Models.Response;
using Com.Brimedor.Repository;
using Com.Brimedor.Resources;
using Com.Brimedor.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace Com.Brimedor.Services.Impls;

public class AnnotationService : IAnnotationService
{
    public async Task<bool> CreateOrAddItem(UserIdentity user, long articleId, CreateAnnotationRequest request)
    {
        var articleRepo = Ioc.Resolve<IRepository<Article>>();

        var article = await articleRepo.GetById(articleId)
            .Include(x => x.Localizations)
            .FirstOrDefaultAsync();

        var annotation = await Get(user, articleId, request.Language.To<LanguageCode>());

        if (annotation == null)
        {
            var createItemRequest = request.Item;

            if (createItemRequest is { NewLocalization: null })
            {
                createItemRequest.NewLocalization = request.ProvideTranslation
                    ? new NewAnnotationLocalizationRequest()
                    {
                        Code = user.Localization.DefaultLanguage.Code,
                        Text = request.Item.Text,
                        Slug = request.Item.Text.Slugify(),
                    }
                    : null;
            }

            annotation = new ArticleAnnotation()
            {
                ArticleId = articleId,
                Localizations = new List<ArticleAnnotationLocalization>
                {
                    new()
                    {
                        Language = (LanguageCode)request.Language,
                    }
                }
            };

            annotation = await MapAndSetNewValues(user, request, createItemRequest, annotation);

            article.Localizations.First().AnnotationCount++;
            await articleRepo.Update(article);
        }
        else
        {
            var addItemRequest = request;

            await AddItem(user, annotation, addItemRequest);
        }

        return true;
    }

    public async Task<bool> Delete(UserIdentity user, long id)
    {
        var repo = Ioc.Resolve<IRepository<ArticleAnnotation>>();

        var annotation = await repo.GetById(id, options: opts => opts.Include(x => x.Localizations))
            .FirstOrDefaultAsync() ?? throw new ArtiklloBadRequestException(Texts.RESOURCE_NOT_FOUND, TextSource.Api);


        await repo.Delete(annotation);
        return true;
    }

    public async Task<PaginationResult<AnnotationDto>> GetAll(UserIdentity user, long articleId, ListAnnotationRequest request)
    {
        var repo = Ioc.Resolve<IRepository<ArticleAnnotation>>();

        var annotations = await repo
            .GetAll(options: opts => opts
            .Include(x => x.Localizations)
            .Include(x => x.Items)
            .ThenInclude(x => x.Texts.Where(x => x.Code == user.Localization.DefaultLanguage.Code))
            .Include(x => x.Items)
            .ThenInclude(x => x.Explanations.Where(x => x.Code == user.Localization.DefaultLanguage.Code))
            .Include(x => x.Items)
            .ThenInclude(x => x.Reactions)
            .Where(x => x.ArticleId == articleId)
            .OrderByDescending(x => x.CreateDate))
            .ToPaginationList(request.Page, request.Size);

        return annotations.Map(AnnotationMapper.MapToAnnotationsDto());
    }


    public async Task<AnnotationDto> GetBySlug(UserIdentity user, long articleId, string slug)
    {
        var repo = Ioc.Resolve<IRepository<ArticleAnnotation>>();

        var annotation = await repo
            .GetAll(options: opts => opts
            .Include(x => x.Localizations)
            .Include(x => x.Items)
            .ThenInclude(x => x.Texts.Where(x => x.Code == user.Localization.DefaultLanguage.Code))
            .Include(x => x.Items)
            .ThenInclude(x => x.Explanations.Where(x => x.Code == user.Localization.DefaultLanguage.Code))
            .Include(x => x.Items)
            .ThenInclude(x => x.Reactions)
            .Where(x => x.ArticleId == articleId))
            .WhereSlugIs(slug)
            .FirstOrDefaultAsync() ?? throw new ArtiklloBadRequestException(Texts.RESOURCE_NOT_FOUND, TextSource.Api);

        return annotation.Map(AnnotationMapper.MapToAnnotationDto());
    }

    public async Task<AnnotationDto> GetByText(UserIdentity user, long articleId, string text)
    {
        var repo = Ioc.Resolve<IRepository<ArticleAnnotation>>();

        var annotation = await repo
            .GetAll(options: opts => opts
            .Include(x => x.Localizations)
            .Include(x => x.Items)
            .ThenInclude(x => x.Texts.Where(x => x.Code == user.Localization.DefaultLanguage.Code))
            .Include(x => x.Items)
            .ThenInclude(x => x.Explanations.Where(x => x.Code == user.Localization.DefaultLanguage.Code))
            .Include(x => x.Items)
            .ThenInclude(x => x.Reactions)
            .Where(x => x.ArticleId == articleId))
            .WhereTextIs(text)
            .FirstOrDefaultAsync() ?? throw new ArtiklloBadRequestException(Texts.RESOURCE_NOT_FOUND, TextSource.Api);

        return annotation.Map(AnnotationMapper.MapToAnnotationDto());
    }

    public async Task<AnnotationDto> GetById(UserIdentity user, long id)
    {
        var repo = Ioc.Resolve<IRepository<ArticleAnnotation>>();

        var annotation = await repo.GetById(id,
            options: opts => opts
            .Include(x => x.Localizations)
            .Include(x => x.Items)
            .ThenInclude(x => x.Texts.Where(x => x.Code == user.Localization.DefaultLanguage.Code))
            .Include(x => x.Items)
            .ThenInclude(x => x.Explanations.Where(x => x.Code == user.Localization.DefaultLanguage.Code))
            .Include(x => x.Items)
            .ThenInclude(x => x.Reactions))
            .FirstOrDefaultAsync() ?? throw new ArtiklloBadRequestException(Texts.RESOURCE_NOT_FOUND, TextSource.Api);

        return annotation.Map(AnnotationMapper.MapToAnnotationDto());
    }



    public async Task<bool> UpdateItem(UserIdentity user, long annotationItemId, UpdateAnnotationItemRequest request)
    {
        var repo = Ioc.Resolve<IRepository<ArticleAnnotationItem>>();
        var articleLocalizationRepo = Ioc.Resolve<IRepository<ArticleLocalization>>();
        var annotationItemLocalizationRepo = Ioc.Resolve<IRepository<ArticleAnnotationItemLocalization>>();

        var annotationItem = await repo.GetById(annotationItemId,
            options: opts => opts.Include(x => x.ArticleAnnotation)
            .Include(x => x.Texts.Where(x => x.Code == (LanguageCode)request.Language))
            .Include(x => x.Explanations.Where(x => x.Code == (LanguageCode)request.Language)))
            .FirstOrDefaultAsync() ?? throw new ArtiklloBadRequestException(Texts.RESOURCE_NOT_FOUND, TextSource.Api);

        var articleLocalization = await articleLocalizationRepo.GetAll(
            options: opts => opts.Where(x => x.ArticleId == annotationItem.ArticleAnnotation.ArticleId)
            .Where(x => x.Code == (LanguageCode)request.Language))
            .FirstOrDefaultAsync();

        if (!string.IsNullOrEmpty(request.Text))
        {
            if (annotationItem.Texts.Any())
                annotationItem.Texts.First().Text = request.Text;
            else
            {
                annotationItem.Texts = new List<ArticleAnnotationItemLocalization>
                {
                    new()
                    {
                        Code = (LanguageCode)request.Language,
                        Text = request.Text,
                        Slug = request.Text.Slugify()
                    }
                };

                articleLocalization.AnnotationItemTextsCount++;
                await articleLocalizationRepo.Update(articleLocalization);
            }

            await repo.Update(annotationItem);
        }

        if (request.Explanation != null)
        {
            if (annotationItem.Explanations.Any())
                annotationItem.Explanations.First().Text = request.Explanation.Text;
            else
            {
                annotationItem.Explanations = new List<ArticleAnnotationItemExplanation>
                {
                    new()
                    {
                        Code = (LanguageCode)request.Language,
                        Text = request.Explanation.Text,
                        Url = request.Explanation.Url
                    }
                };
                articleLocalization.AnnotationItemExplanationTextsCount++;
                await articleLocalizationRepo.Update(articleLocalization);
            }

            await repo.Update(annotationItem);
        }

        return true;
    }

    public async Task<bool> UpdateItemStatus(UserIdentity user, long id, UpdateAnnotationItemStatusRequest request)
    {
        var repo = Ioc.Resolve<IRepository<ArticleAnnotationItem>>();

        var annotationItem = await repo.GetById(id)
            .FirstOrDefaultAsync() ?? throw new ArtiklloBadRequestException(Texts.RESOURCE_NOT_FOUND, TextSource.Api);

        annotationItem.Status = request.Status;

        await repo.Update(annotationItem);
        return true;
    }

    public async Task<bool> DeleteItem(UserIdentity user, long id)
    {
        var repo = Ioc.Resolve<IRepository<ArticleAnnotationItem>>();
        var articleLocalizationRepo = Ioc.Resolve<IRepository<ArticleLocalization>>();

        var annotationItem = await repo.GetById(id,
            options: opts => opts.Include(x => x.ArticleAnnotation))
            .FirstOrDefaultAsync() ?? throw new ArtiklloBadRequestException(Texts.RESOURCE_NOT_FOUND, TextSource.Api);

        var localization = await articleLocalizationRepo.GetAll(
            options: opts => opts.Where(x => x.ArticleId == annotationItem.ArticleAnnotation.ArticleId))
            .FirstOrDefaultAsync();

        if (localization != null)
        {
            localization.AnnotationItemsCount--;
            await articleLocalizationRepo.Update(localization);
        }

        await repo.Delete(annotationItem);
        return true;
    }

    public async Task<bool> LikeOrDislikeAnnotationItem(UserIdentity user, long itemId, bool like = true)
    {
        var repo = Ioc.Resolve<IRepository<ArticleAnnotationItem>>();
        var reactionEventRepo = Ioc.Resolve<IRepository<ReactionEvent>>();

        var annotationItem = await repo.GetById(itemId,
            options: opts => opts.Include(x => x.Reactions
                    .Where(x => x.Reactor.OwnerKey == user.UserCode)
                    .Where(x => x.Reason != null && x.Reason == ReactionEventReason.AnnotationLike))
                        .ThenInclude(x => x.Reactor))
            .FirstOrDefaultAsync() ?? throw new ArtiklloBadRequestException(Texts.RESOURCE_NOT_FOUND, TextSource.Api);

        var data = AnnotationManager.CalculateNewReaction(annotationItem.NrOfLikes, annotationItem.NrOfDislikes, annotationItem.Reactions.FirstOrDefault()?.Type, like ? ReactionType.Like : ReactionType.DisLike);

        annotationItem.NrOfLikes = data.newReactions.likes;
        annotationItem.NrOfDislikes = data.newReactions.dislikes;

        var events = new List<ReactionEvent>();
        if (data.oldReaction is ReactionType.Like or ReactionType.DisLike && (data.oldReaction == ReactionType.Like && !like || data.oldReaction == ReactionType.DisLike && like))
        {
            events.Add(new ReactionEvent()
            {
                Reactor = new Reactor()
                {
                    Type = ReactorType.Anonymous,
                    OwnerKey = user.UserCode
                },
                ArticleAnnotationItemId = annotationItem.Id,
                Type = ReactionType.None,
                Reason = ReactionEventReason.NoneOrUncategorized
            });
        }

        if (data.newReaction != ReactionType.None)
        {
            events.Add(new ReactionEvent()
            {
                Reactor = new Reactor()
                {
                    Type = ReactorType.Anonymous,
                    OwnerKey = user.UserCode
                },
                ArticleAnnotationItemId = annotationItem.Id,
                Type = data.newReaction,
                Reason = ReactionEventReason.AnnotationLike
            });
        }

        await repo.Update(annotationItem);
        await reactionEventRepo.Create(events);

        return true;
    }

    private async Task<ArticleAnnotation> MapAndSetNewValues(UserIdentity user, CreateAnnotationRequest request, CreateAnnotationItemRequest? item, ArticleAnnotation annotation)
    {
        annotation =
            AnnotationMapper.MapCreateRequestForAnnotationItemToAnnotation(user, request, annotation, item);
        return annotation;
    }

    private async Task<ArticleAnnotation> AddItem(UserIdentity user, ArticleAnnotation annotation, CreateAnnotationRequest request)
    {
        var repo = Ioc.Resolve<IRepository<ArticleAnnotation>>();
        var createItemRequest = request.Item;

        if (createItemRequest is { NewLocalization: null })
        {
            createItemRequest.NewLocalization = request.ProvideTranslation
                ? new NewAnnotationLocalizationRequest()
                {
                    Code = user.Localization.DefaultLanguage.Code,
                    Text = request.Item.Text,
                    Slug = request.Item.Text.Slugify(),
                }
                : null;
        }

        annotation = await MapAndSetNewValues(user, request, createItemRequest, annotation);

        await repo.Update(annotation);
        return annotation;
    }
}
