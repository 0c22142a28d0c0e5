/*
 * Turns Annotation and AnnotationItem entities into DTOs and passes the caller's user id down to
 * every item. That id only decides each item's IsLikedOrDisliked. The list and page overloads wrap
 * the single-item mappers, and each single mapper returns null for a null entity.
 */
using Com.Brimedor.Domains.DTOs;
using Com.Brimedor.Domains.DTOs.Assemblers;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Models.Response;
using System.Collections.Generic;
using System.Linq;
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Enums;
using System.Data;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Configuration;

namespace Com.Brimedor.Domains.DTOs.Assemblers
{
    public static class AnnotationAssembler
    {
        public static AnnotationDto ToAnnotationDto(this Annotation u, string userId = null, IEnumerable<string> ids = null)
        {
            // Returning null here means callers can map optional navigations without checking for
            // null first.
            if (u is null)
            {
                return null;
            }

            // Items are mapped with the same userId, so each one reports that caller's own like or
            // dislike. A null AnnotationItems gives a null list, not an empty one, because ?.
            // stops the whole chain.
            return new AnnotationDto
            {
                Id = u.Id,
                AnnotationId = u.AnnotationId,
                Text = u.AnnotationText,
                CreatedAt = u.CreatedAt,
                UpdatedAt = u.UpdatedAt,
                Creator = u.Creator?.ToUserLightDto(),
                AnnotationItems = u.AnnotationItems?.Select(x => x.ToAnnotationItemDto(userId)).ToList()
            };
        }

        public static AnnotationItemDto ToAnnotationItemDto(this AnnotationItem u, string userId = null)
        {
            if (u is null)
            {
                return null;
            }

            // The counts split the same like records by their Like flag, and a null collection
            // counts as zero: records true, true, false give NbLike 2 and NbDislike 1.
            // IsLikedOrDisliked reads the user's first record, giving true or false, or null when
            // there is no userId, no record or no collection. Sources and Signalements stay null,
            // not empty, when their collections are null.
            return new AnnotationItemDto
            {
                Id = u.Id,
                Content = u.Content,
                Status = u.Status.ToString(),
                CreatedAt = u.CreatedAt,
                UpdatedAt = u.UpdatedAt,
                NbLike = u.LikeAnnotationItems?.Count(l => l.Like) ?? 0,
                NbDislike = u.LikeAnnotationItems?.Count(l => !l.Like) ?? 0,

                IsLikedOrDisliked = userId == null ? null : u.LikeAnnotationItems?.Where(l => l.UserId == userId).Select(l => (bool?)l.Like).FirstOrDefault(),

                User = u.User?.ToUserLightDto(),
                Sources = u.AnnotationItemDocuments?.ToDocumentDto().ToList(),
                Signalements = u.Signalements?.ToSignalementDto().ToList() 
            };
        }

        /// <summary>
        /// Select is deferred, so the mapping runs again on each enumeration and builds new DTOs
        /// each time. A null source gives null.
        /// </summary>
        public static IEnumerable<AnnotationDto> ToAnnotationDto(this IEnumerable<Annotation> j, string userId = null, IEnumerable<string> ids=null)
            => j?.Select(u => u.ToAnnotationDto(userId, ids));

        /// <summary>
        /// Maps each page item through ToAnnotationDto with the same userId via
        /// PaginationResult.Map. A null page gives null.
        /// </summary>
        public static PaginationResult<AnnotationDto> ToAnnotationDto(this PaginationResult<Annotation> j, string userId = null, IEnumerable<string> ids = null)
            => j?.Map(u => u.ToAnnotationDto(userId, ids));

        public static IEnumerable<AnnotationItemDto> ToAnnotationItemDto(this IEnumerable<AnnotationItem> j, string userId = null)
            => j?.Select(u => u.ToAnnotationItemDto(userId));

        /// <summary>
        /// No user id is passed, so every item's IsLikedOrDisliked stays null in this paged form.
        /// </summary>
        public static PaginationResult<AnnotationItemDto> ToAnnotationItemDto(this PaginationResult<AnnotationItem> j)
            => j?.Map(u => u.ToAnnotationItemDto());
    }
}
