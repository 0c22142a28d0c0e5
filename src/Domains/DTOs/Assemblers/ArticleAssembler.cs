/*
 * Builds the article-side DTOs: full and light article views, comments, themes and contributors,
 * plus an upload request shaped from an article upload. Nested users go through UserAssembler and
 * documents through CommonAssembler. Article documents are split by DocumentType into separate
 * lists. Each entity mapper returns null for a null entity, and the list and page overloads only
 * wrap those mappers, mapping lazily through Select or through PaginationResult.Map.
 */
using Com.Brimedor.Domains.DTOs;
using Com.Brimedor.Domains.DTOs.Assemblers;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Response;
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Enums;
using System.Data;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Configuration;
using Com.Brimedor.Domains.Models.Request;

namespace Com.Brimedor.Domains.DTOs.Assemblers
{
    public static class ArticleAssembler
    {
        /// <summary>
        /// With onlyActive true, only approved contributors are listed. With false, all are kept.
        /// </summary>
        public static ArticleDto ToArticleDto(this Article u, bool onlyActive = true)
        {
            if (u is null)
            {
                return null;
            }

            // Owner becomes the full UserDto, while contributors, supporters and followers use the
            // light view. A related row whose User is not loaded becomes a null entry, because
            // ToUserLightDto returns null for null. The three document lists split one collection
            // by Type, so a document with any other type, or no type, lands in none of them. A
            // null collection leaves all three lists null rather than empty. Counts treat a
            // missing collection as zero: five votes with three approved give VoteCount 5 and
            // VoteApprovedCount 3.
            return new ArticleDto
            {
                Id = u.Id,
                Title = u.Title,
                Description = u.Description,
                CoverImage = u.CoverImage,
                FundingAmount = u.FundingAmount,
                FundingCollected = u.FundingCollected,
                Status = u.Status.ToString(),
                CommentCount = u.Comments?.Count ?? 0,
                CreatedAt = u.CreatedAt,
                UpdatedAt = u.UpdatedAt,
                Owner = u.Owner?.ToUserDto(),
                Contributors = u.Contributors?.Where(c=> !onlyActive || c.Status == Status.APPROVED).Select(c => c.User.ToUserLightDto()).ToList(),
                Supporters = u.Supporters?.Select(s => s.User.ToUserLightDto()).ToList(),
                Followers = u.Followers?.Select(f => f.User.ToUserLightDto()).ToList(),
                Theme = u.Theme?.ToThemeDto(),
                Regime = u.Regime?.ToString(),
                IsFundingRequest = u.IsFundingRequest,
                Formats = u.Formats?.Select(f => f.ToString()).ToList(),
                OtherFormat = u.OtherFormat,
                Resources = u.Resources,
                OtherResource = u.OtherResource,
                Documents = u.ArticleDocuments?.Where(d => d.Type == DocumentType.ARTICLE).ToDocumentDto().ToList(),
                Sources = u.ArticleDocuments?.Where(d => d.Type == DocumentType.ARTICLESOURCE).ToDocumentDto().ToList(),
                SourcesDraft = u.ArticleDocuments?.Where(d => d.Type == DocumentType.ARTICLESOURCEDRAFT).ToDocumentDto().ToList(),
                TitleDraft = u.TitleDraft,
                CoverImageDraft = u.CoverImageDraft,
                DescriptionDraft = u.DescriptionDraft,
                ProposalId = u.ProposalId,
                DescriptionProposition = u.DescriptionProposition,
                TokenUri = u.TokenUri,
                TokenId = u.TokenId,
                StartDate = u.StartDate,
                VoteCount = u.Votes?.Count ?? 0,
                VoteApprovedCount = u.Votes?.Count(v => v.IsAproved) ?? 0,
                VideoUrl = u.VideoUrl,
                AudioUrl = u.AudioUrl,
            };
        }

        /// <summary>
        /// Lighter article view for lists; user is optional and only drives HasVoted.
        /// </summary>
        public static ArticleLightDto ToArticleLightDto(this Article u, UserIdentity user = null)
        {
            if (u is null)
            {
                return null;
            }

            // Differs from the full view: the cover image goes into BackgroundImageUrl, Owner uses
            // the light user view, and draft sources, comment count and the people lists are not
            // set. Owner and Theme are called without ?. but are extension calls that return null
            // for a null entity. HasVoted is true only when a user is given and at least one vote
            // has that UserId. A null Votes compares as not equal to true, so HasVoted is false.
            return new ArticleLightDto
            {
                Id = u.Id,
                Title = u.Title,
                Description = u.Description,
                CreatedAt = u.CreatedAt,
                BackgroundImageUrl = u.CoverImage,
                Status = u.Status.ToString(),
                UpdatedAt = u.UpdatedAt,
                FundingAmount = u.FundingAmount,
                FundingCollected = u.FundingCollected,
                Owner = u.Owner.ToUserLightDto(),
                Theme = u.Theme.ToThemeDto(),
                Regime = u.Regime?.ToString(),
                IsFundingRequest = u.IsFundingRequest,
                Formats = u.Formats?.Select(f => f.ToString()).ToList(),
                OtherFormat = u.OtherFormat,
                Resources = u.Resources,
                OtherResource = u.OtherResource,
                Documents = u.ArticleDocuments?.Where(d => d.Type == DocumentType.ARTICLE).ToDocumentDto().ToList(),
                Sources = u.ArticleDocuments?.Where(d => d.Type == DocumentType.ARTICLESOURCE).ToDocumentDto().ToList(),
                TitleDraft = u.TitleDraft,
                CoverImageDraft = u.CoverImageDraft,
                DescriptionDraft = u.DescriptionDraft,
                ProposalId = u.ProposalId,
                DescriptionProposition = u.DescriptionProposition,
                TokenUri = u.TokenUri,
                TokenId = u.TokenId,
                HasVoted = user != null && u.Votes?.Any(v => v.UserId == user.UserId) == true,
                VoteCount = u.Votes?.Count ?? 0,
                VoteApprovedCount = u.Votes?.Count(v => v.IsAproved) ?? 0,
                StartDate = u.StartDate,
                VideoUrl = u.VideoUrl,
                AudioUrl = u.AudioUrl,
            };
        }

        /// <summary>
        /// Deferred Select: each enumeration maps again, and every article gets the same user, so
        /// HasVoted reflects that one caller.
        /// </summary>
        public static IEnumerable<ArticleLightDto> ToArticleLightDto(this IEnumerable<Article> j, UserIdentity user = null)
            => j?.Select(j => j.ToArticleLightDto(user));

        /// <summary>
        /// Maps each page item through ToArticleLightDto with the same user via
        /// PaginationResult.Map. A null page gives null.
        /// </summary>
        public static PaginationResult<ArticleLightDto> ToArticleLightDto(this PaginationResult<Article> j, UserIdentity user = null)
            => j?.Map(j => j.ToArticleLightDto(user));

        /// <summary>
        /// userId marks the caller's own like (true) or dislike (false); null when they have none.
        /// </summary>
        public static CommentDto ToCommentDto(this Comment u, string userId = null)
        {
            if (u is null)
            {
                return null;
            }

            // Like counts follow the annotation-item rule: a null LikeCommentaires counts as zero,
            // and records true, false, false give NbLike 1 and NbDislike 2. Only the user's first
            // like record is read.
            return new CommentDto
            {
                Id = u.Id,
                Content = u.Content,
                IsLikedOrDisliked = userId == null ? null : u.LikeCommentaires?.Where(l => l.UserId == userId).Select(l => (bool?)l.Like).FirstOrDefault(),
                NbLike = u.LikeCommentaires?.Count(l => l.Like) ?? 0,
                NbDislike = u.LikeCommentaires?.Count(l => !l.Like) ?? 0,
                User = u.User.ToUserLightDto(),
                Sources = u.CommentDocuments?.ToDocumentDto().ToList(),
                Signalements = u.Signalements?.ToSignalementDto().ToList(),
            };
        }
        /// <summary>
        /// Deferred like the other list overloads, and every comment is marked with the same
        /// userId.
        /// </summary>
        public static IEnumerable<CommentDto> ToCommentDto(this IEnumerable<Comment> j, string userId = null)
            => j?.Select(u => u.ToCommentDto(userId));

        public static ThemeDto ToThemeDto(this Theme u)
        {
            if (u is null)
            {
                return null;
            }

            return new ThemeDto
            {
                Id = u.Id,
                Name = u.Name,
            };
        }
        public static IEnumerable<ThemeDto> ToThemeDto(this IEnumerable<Theme> j)
            => j?.Select(u => u.ToThemeDto());

        public static ContributorDto ToContributorDto(this Contributor u)
        {
            if (u is null)
            {
                return null;
            }

            // The article is mapped with no user, so its HasVoted is false here. Links is copied
            // into a new list, or stays null.
            return new ContributorDto
            {
                Id = u.Id,
                Fullname = u.Fullname,
                Email = u.Email,
                Resource = u.Resource,
                Links = u.Links?.ToList(),
                Status = u.Status.ToString(),
                Article = u.Article.ToArticleLightDto(),
                User = u.User.ToUserLightDto(),
                ContributorDocuments = u.ContributorDocuments?.ToDocumentDto().ToList(),
            };
        }

        public static ContributorLightDto ToContributorLightDto(this Contributor u)
        {
            if (u is null)
            {
                return null;
            }

            // Same as ToContributorDto without Links and the contributor's User. The article again
            // gets the light view with no user.
            return new ContributorLightDto
            {
                Id = u.Id,
                Fullname = u.Fullname,
                Email = u.Email,
                Status = u.Status.ToString(),
                Resource = u.Resource,
                Article = u.Article.ToArticleLightDto(),
                ContributorDocuments = u.ContributorDocuments?.ToDocumentDto().ToList()
            };
        }

        /// <summary>
        /// Deferred list wrapper over ToContributorLightDto; the paged form below does the same
        /// through PaginationResult.Map, and both pass null through.
        /// </summary>
        public static IEnumerable<ContributorLightDto> ToContributorLightDto(this IEnumerable<Contributor> j)
            => j?.Select(j => j.ToContributorLightDto());

        public static PaginationResult<ContributorLightDto> ToContributorLightDto(this PaginationResult<Contributor> j)
           => j?.Map(j => j.ToContributorLightDto());

        public static UploadFilesRequest ToUploadFilesRequest(this UploadArticleFilesRequest u)
        {
            // Wraps each uploaded file in its own FormFileRequest holding a one-element
            // MorceauxFiles collection. The extension comes from the file name without its leading
            // dot: report.pdf gives pdf, and a name without an extension gives an empty string. A
            // null Files leaves Files null, and Formats is passed on as is.
            return new UploadFilesRequest
            {
                Formats = u.Formats,
                Files = u.Files?.Select(f => new FormFileRequest { MorceauxFiles = [f], Extension = Path.GetExtension(f.FileName).TrimStart('.') }).ToList()
            };
        }
    }
}
