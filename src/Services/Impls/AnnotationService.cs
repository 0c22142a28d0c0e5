/*
 * Manages annotations attached to articles and the items inside them, using repositories for
 * storage and a publication domain object to turn request sources into documents. An annotation is
 * identified by its article id together with a request-supplied AnnotationId, and it holds a list
 * of items. Creating either starts a new annotation with a first item or appends an item to the
 * existing one. Both paths build the item in MapAndSetNewValues, so every new item starts as
 * PENDING with its source documents attached. Item edits, status changes, deletion and reactions
 * all load the item by id, change it and save it, and a missing record raises NotFoundException.
 */
using Com.Brimedor.Domains;
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.DTOs.Assemblers;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Exceptions;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Response;
using Com.Brimedor.Repositories;
using Com.Brimedor.Services.Interfaces;

namespace Com.Brimedor.Services.Impls;

public class AnnotationService : IAnnotationService
{
    private readonly ArticleRepository _articleRepository;
    private readonly AnnotationRepository _annotationRepository;
    private readonly AnnotationItemRepository _annotationItemRepository;
    private readonly PublicationDomain _publicationDomain;

    public AnnotationService(ArticleRepository articleRepository, AnnotationRepository annotationRepository, AnnotationItemRepository annotationItemRepository,
        PublicationDomain publicationDomain)
    {
        _articleRepository = articleRepository;
        _annotationRepository = annotationRepository;
        _annotationItemRepository = annotationItemRepository;
        _publicationDomain = publicationDomain;
    }

    public async Task<bool> CreateOrAddItem(UserIdentity user, long articleId, CreateAnnotationRequest request)
    {

        // The article must exist before anything is read or written; otherwise nothing is stored.
        if (await _articleRepository.GetById(articleId) == null)
            throw new NotFoundException("L'article est introuvable");

        // The lookup uses the pair of article id and AnnotationId, so the same AnnotationId under
        // another article yields a separate annotation.
        var annotation = await _annotationRepository.GetByAnnotationId(articleId, request.AnnotationId);

        if (annotation == null)
        {
            // AnnotationText is only taken from the request here; when the annotation already
            // exists, the request's AnnotationText is ignored. The empty item list is needed
            // because MapAndSetNewValues adds to it directly.
            annotation = new Annotation()
            {
                ArticleId = articleId,
                AnnotationId = request.AnnotationId,
                AnnotationText = request.AnnotationText,
                CreatedBy = user.UserId,
                AnnotationItems = new List<AnnotationItem>()
            };

            annotation = await MapAndSetNewValues(user, request, annotation);

            await _annotationRepository.Create(annotation);
        }
        else
        {
            var addItemRequest = request;

            // An existing annotation only gains one more item and is updated rather than created.
            await AddItem(user, annotation, addItemRequest);
        }

        // Always true when it returns; every failure surfaces as an exception instead.
        return true;
    }

    public async Task<bool> Delete(UserIdentity user, long id)
    {
        var repo = _annotationRepository;

        var annotation = await repo.GetById(id) ?? throw new NotFoundException("L'annotation est introuvable");


        await repo.Delete(annotation);
        return true;
    }

    public async Task<PaginationResult<AnnotationDto>> GetAll(UserIdentity user, long articleId, ListAnnotationRequest request)
    {
        var repo = _annotationRepository;

        var annotations = await repo
            .GetAllAsync(articleId, request);

        // Paging and filtering happen in the repository, and the resulting page is converted with
        // the caller's id.
        return annotations.ToAnnotationDto(user.UserId);
    }


    public async Task<AnnotationDto> GetBySlug(UserIdentity user, long articleId, string slug)
    {
        var repo = _annotationRepository;

        var annotation = await repo
            .GetBySlug(articleId, slug) ?? throw new NotFoundException("L'annotation est introuvable");

        return annotation.ToAnnotationDto(user.UserId);
    }

    public async Task<AnnotationDto> GetByText(UserIdentity user, long articleId, string text)
    {
        var repo = _annotationRepository;

        var annotation = await repo
            .GetByText(articleId, text) ?? throw new NotFoundException("L'annotation est introuvable");

        return annotation.ToAnnotationDto(user.UserId);
    }

    public async Task<AnnotationDto> GetById(UserIdentity user, long id)
    {
        var annotation = await _annotationRepository.GetById(id) ?? throw new NotFoundException("L'annotation est introuvable");

        return annotation.ToAnnotationDto(user.UserId);
    }



    public async Task<bool> UpdateItem(UserIdentity user, long annotationItemId, UpdateAnnotationItemRequest request)
    {
        var repo = _annotationItemRepository;

        var annotationItem = await repo.GetById(annotationItemId) ?? throw new NotFoundException("L'annotation est introuvable");

        // A null or empty Content leaves the item untouched and skips the save, yet the method
        // still returns true.
        if (!string.IsNullOrEmpty(request.Content))
        {
            annotationItem.Content = request.Content;

            await repo.Update(annotationItem);
        }

        return true;
    }

    public async Task<bool> UpdateItemStatus(UserIdentity user, long id, UpdateAnnotationItemStatusRequest request)
    {
        var repo = _annotationItemRepository;

        var annotationItem = await repo.GetById(id)
            ?? throw new NotFoundException("L'annotation est introuvable");

        // Enum.Parse matches names case-sensitively, so "pending" fails where "PENDING" succeeds;
        // an unknown name throws ArgumentException and the item is not saved.
        annotationItem.Status = Enum.Parse<Status>(request.Status);

        await repo.Update(annotationItem);
        return true;
    }

    public async Task<bool> DeleteItem(UserIdentity user, long id)
    {
        var repo = _annotationItemRepository;

        var annotationItem = await repo.GetById(id) ?? throw new NotFoundException("L'annotation est introuvable");

        await repo.Delete(annotationItem);
        return true;
    }

    public async Task<bool> LikeOrDislikeAnnotationItem(UserIdentity user, long itemId, bool like = true)
    {
        var repo = _annotationItemRepository;

        var annotationItem = await repo.GetById(itemId) ?? throw new NotFoundException("L'annotation est introuvable");

        // Each user keeps at most one reaction per item, and the call toggles it. With no
        // reaction, like=true adds a like. A second like=true removes it. A later like=false turns
        // an existing like into a dislike.
        var reaction = annotationItem.LikeAnnotationItems.FirstOrDefault(x => x.UserId == user.UserId);

        if (reaction == null)
            annotationItem.LikeAnnotationItems.Add(new LikeAnnotationItem() { UserId = user.UserId, Like = like });
        else if (reaction.Like == like)
            annotationItem.LikeAnnotationItems.Remove(reaction);
        else
            reaction.Like = like;

        // Saving the item also persists the added, removed or changed reaction in its collection.
        await repo.Update(annotationItem);

        return true;
    }

    private async Task<Annotation> MapAndSetNewValues(UserIdentity user, CreateAnnotationRequest request, Annotation annotation)
    {
        // The source documents are awaited before the item is added, and they are created under
        // the caller's id as ANNOTATIONSOURCE documents.
        annotation.AnnotationItems.Add(new AnnotationItem()
        {
            Content = request.Content,
            UserId = user.UserId,
            Status = Status.PENDING,
            AnnotationItemDocuments = await _publicationDomain.ToDocuments(request.Sources, user.UserId, DocumentType.ANNOTATIONSOURCE)
        });
        return annotation;
    }

    private async Task<Annotation> AddItem(UserIdentity user, Annotation annotation, CreateAnnotationRequest request)
    {
        var repo = _annotationRepository;

        // The same annotation instance is changed in place and then saved with its new item.
        annotation = await MapAndSetNewValues(user, request, annotation);

        await repo.Update(annotation);
        return annotation;
    }
}
