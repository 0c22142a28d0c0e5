/*
 * Declares the annotation operations on an article: creating or adding items, editing an item or
 * its status, deleting, lookup by id, slug or text, paged listing, and like or dislike on items.
 * Every member takes the calling UserIdentity.
 */
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Response;

namespace Com.Brimedor.Services.Interfaces;

public interface IAnnotationService
{
    //Crud Annotation
    public Task<bool> CreateOrAddItem (UserIdentity user, long articleId, CreateAnnotationRequest request);
    public Task<bool> UpdateItem(UserIdentity user, long id, UpdateAnnotationItemRequest request);
    public Task<bool> UpdateItemStatus(UserIdentity user, long id, UpdateAnnotationItemStatusRequest request);
    /// <summary>
    /// Delete and DeleteItem have the same signature, so overloads cannot tell them apart; callers
    /// pick one by name.
    /// </summary>
    public Task<bool> Delete(UserIdentity user, long id);

    public Task<bool> DeleteItem (UserIdentity user, long id);
    public Task<AnnotationDto> GetById(UserIdentity user, long id);
    /// <summary>
    /// Slug and text lookups are scoped to articleId, so the same slug or text under another
    /// article does not match.
    /// </summary>
    public Task<AnnotationDto> GetBySlug(UserIdentity user, long articleId, string slug);
    public Task<AnnotationDto> GetByText(UserIdentity user, long articleId, string text);
    public Task<PaginationResult<AnnotationDto>> GetAll(UserIdentity user,long articleId, ListAnnotationRequest request);
    //like|dislike
    public Task<bool> LikeOrDislikeAnnotationItem(UserIdentity user, long itemId, bool like = true);

}
