using Com.Brimedor.Domains.DateHandler;
using Com.Brimedor.Domains.DTOs;
using Com.Brimedor.Domains.DTOs.Assemblers;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Response;
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Brimedor.Domains.Helpers;
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Enums;
using System.Data;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Configuration;
using Com.Brimedor.Domains.Models.Request;

namespace Com.Brimedor.Domains.DTOs.Assemblers
{
    /// <summary>
    /// Maps articles, comments, themes and contributors to response objects. Navigation properties
    /// must be loaded first or their fields come out null.
    /// </summary>
    public static class ArticleAssembler
    {
        /// <summary>
        /// With onlyActive true, inactive contributors are dropped from the list. With false, all
        /// are kept.
        /// </summary>
        public static ArticleDto ToArticleDto(this Article u, bool onlyActive = true)
        {
            if (u is null)
            {
                return null;
            }

            return new ArticleDto
            {
                Id = u.Id,
                Title = u.Title,
                Body = u.Body,
                Picture = u.Picture,
                MasterType = u.MasterType,
                ArticleType = u.ArticleType,
                Status = u.Status,
                Remark = u.Remark,
                NbDislike = u.NbDislike,
                NbLike = u.NbLike,
                NbComment = u.NbComment,
                NbComplaint = u.NbComplaint,
                IsActive = u.IsActive,
                CreatedDate = u.CreatedDate,
                UpdatedDate = u.UpdatedDate,
                PrincipalContributor = u.PrincipalContributor?.ToUserLightDto(),
                Contributors = u.Contributors?.Where(c=> !onlyActive || c.IsActive).Select(c => c.ToContributorLightDto()).ToList(),
                Theme = u.Theme?.ToThemeDto(),
            };
        }

        /// <summary>
        /// Lighter article view for lists; user is optional and only drives IsLikedOrDisliked.
        /// </summary>
        public static ArticleLightDto ToArticleLightDto(this Article u, UserIdentity user = null)
        {
            if (u is null)
            {
                return null;
            }

            return new ArticleLightDto
            {
                Id = u.Id,
                Title = u.Title,
                Body = u.Body,
                CreatedDate = u.CreatedDate,
                NbComment = u.NbComment,
                Picture = u.Picture,
                Status = u.Status,
                UpdatedDate = u.UpdatedDate,
                NbDislike = u.NbDislike,
                NbLike = u.NbLike,
                NbComplaint = u.NbComplaint,
                IsActive = u.IsActive,
                Manager = u.PrincipalContributor.ToUserLightDto(),
                Contributors = u.Contributors?.Select(c => c.ToContributorLightDto()).ToList(),
                Theme = u.Theme.ToThemeDto(),
                IsLikedOrDisliked = user != null ? u.ArticleInteractions?.Where(l => l.UserId == user.UserId && l.CreatedBy == user.UserId).Select(l => l.Type).FirstOrDefault() : null,
            };
        }

        public static IEnumerable<ArticleLightDto> ToArticleLightDto(this IEnumerable<Article> j, UserIdentity user = null)
            => j?.Select(j => j.ToArticleLightDto(user));

        public static PaginationResult<ArticleLightDto> ToArticleLightDto(this PaginationResult<Article> j, UserIdentity user = null)
            => j?.Map(j => j.ToArticleLightDto(user));

        /// <summary>
        /// Recursive: each reply is mapped the same way with the same userId, so nested replies are
        /// included to any depth.
        /// </summary>
        public static CommentDto ToCommentDto(this Comment u, string userId = null)
        {
            if (u is null)
            {
                return null;
            }

            return new CommentDto
            {
                Id = u.Id,
                Body = u.Body,
                CreatedDate = u.CreatedDate,
                UpdatedDate = u.UpdatedDate,
                IsLikedOrDisliked = userId == null ? null : u.CommentInteractions?.Where(l => l.UserId == userId).Select(l => l.IsLike).FirstOrDefault(),
                NbLike = u.NbLike,
                NbDislike = u.NbDislike,
                Commentator = u.Commentator.ToUserLightDto(),
                Replies = u.Replies?.OrderByDescending(r => r.CreatedDate).Select(r=> r.ToCommentDto(userId)).ToList(),
            };
        }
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
                Code = u.Code,
                Title = u.Title,
                CreatedDate = u.CreatedDate,
                UpdatedDate = u.UpdatedDate,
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

            return new ContributorDto
            {
                Id = u.Id,
                HasBeenInvited = u.HasBeenInvited,
                Status = u.Status,
                IsActive = u.IsActive,
                CreatedDate = u.CreatedDate,
                UpdatedDate = u.UpdatedDate,
                Contributor = u.Contributor.ToUserLightDto(),
            };
        }

        /// <summary>
        /// IsActive is true only when the contributor is active and has accepted
        /// (JobStatus.ACCEPTED). A pending or refused contributor shows false even if its flag is
        /// set.
        /// </summary>
        public static ContributorLightDto ToContributorLightDto(this Contributor u)
        {
            if (u is null)
            {
                return null;
            }

            return new ContributorLightDto
            {
                Id = u.Id,
                IsActive = u.IsActive && u.Status == JobStatus.ACCEPTED,
                CreatedDate = u.CreatedDate,
                Contributor = u.Contributor.ToUserLightDto(),
                NotificationId = u.Notification != null ? u.Notification.NotificationId : null
            };
        }

        public static IEnumerable<ContributorLightDto> ToContributorLightDto(this IEnumerable<Contributor> j)
            => j?.Select(j => j.ToContributorLightDto());

        public static PaginationResult<ContributorLightDto> ToContributorLightDto(this PaginationResult<Contributor> j)
           => j?.Map(j => j.ToContributorLightDto());

        /// <summary>
        /// No null check here, unlike the other mappers: a null request throws.
        /// </summary>
        public static UploadFilesRequest ToUploadFilesRequest(this UploadArticleFilesRequest u)
        {
            return new UploadFilesRequest
            {
                ArticleQuestion = u.ArticleQuestion,
                ArticleAnswer = u.ArticleAnswer,
                ArticleContent = u.ArticleContent,
                ProfilePicture = u.ProfilePicture,
                AnnotationItem = u.AnnotationItem
            };
        }
    }
}
