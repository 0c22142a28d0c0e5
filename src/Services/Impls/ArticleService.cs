/*
 * Serves article operations over an Entity Framework context: commenting, following, contributing,
 * reporting, liking, committee voting and cascading deletes. Creation, uploads, listings, updates,
 * financing, document building and report creation are passed straight to _publicationDomain.
 * Every method on this partial class shares the same _context, so each SaveChangesAsync also
 * commits whatever else that context is tracking. Live messages go through _notificationHubContext
 * to the connection ids returned by ConnectionsOf, while lasting notifications are written through
 * _notificationService, NotifyUsers or new Notification rows. Voting has a 7-day window from
 * CreatedAt, closed by UpdateProjectStatusAfter7Days, with CreateVotingReminderNotification
 * prompting the committee while the window is still open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using Com.Brimedor.Domains;
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.DTOs.Assemblers;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Exceptions;
using Com.Brimedor.Helpers;
using Com.Brimedor.Infrastructure;
using Com.Brimedor.Infrastructure.Helpers;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Response;
using Com.Brimedor.Services.Interfaces;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Stripe;

namespace Com.Brimedor.Services.Impls
{
    public partial class ArticleService : IArticleService
    {
        /// <summary>
        /// Adds a comment to an existing article, then pushes a live message to each open
        /// connection of the article owner. Returns true on success; every failure is an exception.
        /// </summary>
        public async Task<bool> Comment(UserIdentity user, long id, CommentRequest request)
        {
            // Only null or empty text is rejected here, so a comment made only of spaces is
            // accepted.
            if (string.IsNullOrEmpty(request.Comment))
                throw new BadRequestException("Le commentaire ne doit pas être vide");

            // The article is loaded before anything is written so that a bad id fails without
            // creating anything. It also supplies OwnerId and Title for the message.
            var article = await this._context.Articles
                .FirstOrDefaultAsync(t => t.Id == id)
                ?? throw new NotFoundException("L'article est introuvable");
            var userSystem = await this._userService.GetCurrentUser(user);
            var comment = new Comment()
            {
                CreatedAt = DateTime.UtcNow,
                Content = request.Comment,
                UserId = userSystem.UserId,
                CommentDocuments = await this._publicationDomain.ToDocuments(request.Sources, userSystem.UserId, DocumentType.COMMENTSOURCE),
                ArticleId = id,
                UpdatedAt = DateTime.UtcNow
            };
            await this._context.Comments.AddAsync(comment);

            // Saving happens before the push, so if the save fails the owner is never told about a
            // comment that does not exist.
            await this._context.SaveChangesAsync();
            // Only owners with an open connection hear about the comment. Nothing is stored for an
            // offline owner.
            foreach (var key in ConnectionsOf(t => t == article.OwnerId))
                await this._notificationHubContext.Clients.Client(key)
                    .SendAsync(Constants.OnNewComment, $"{userSystem.Firstname} {userSystem.Lastname} a commenté votre article {article.Title}");

            return true;
        }

        /// <summary>
        /// Builds the article through the publication domain and maps the resulting entity to its
        /// DTO.
        /// </summary>
        public async Task<ArticleDto> Create(UserIdentity user, CreateArticleRequest request)
        {
            var article = await this._publicationDomain.CreateArticle(user, request);
            return article.ToArticleDto();
        }

        /// <summary>
        /// Upload, UploadBypart and ConcatFile only delegate to the publication domain and return
        /// true. Any failure surfaces as an exception thrown by that call.
        /// </summary>
        public async Task<bool> Upload(UserIdentity user, long id, UploadFilesRequest request)
        {
            await this._publicationDomain.UploadFiles(user, id, request);
            return true;
        }

        public async Task<bool> UploadBypart(UserIdentity user, long id, UploadArticleFilesByPartRequest request)
        {
            await this._publicationDomain.UploadOnebyOneFiles(user, id, request);
            return true;
        }

        public async Task<bool> ConcatFile(UserIdentity user, long id, ConcatFileRequest request)
        {
            await this._publicationDomain.ConcatFile(user, id, request);
            return true;
        }


        /// <summary>
        /// Deletes an article and everything hanging off it in a single SaveChangesAsync, so either
        /// the whole graph goes or nothing does.
        /// </summary>
        public async Task<bool> Delete(long id)
        {
            // The Include chain loads the children that are removed through navigations below.
            // Comment documents need ThenInclude because they sit two levels down.
            var article = await this._context.Articles
                .Include(t => t.Contributors)
                .Include(t => t.Notifications)
                .Include(t => t.Annotations)
                .Include(t => t.Comments)
                .ThenInclude(t => t.CommentDocuments)
                .FirstOrDefaultAsync(t => t.Id == id)
                ?? throw new NotFoundException("L'article est introuvable");

            this._context.Contributors.RemoveRange(article.Contributors);
            this._context.Notifications.RemoveRange(article.Notifications);
            this._context.Comments.RemoveRange(article.Comments);
            // Reports are found with a query rather than a navigation. The query matches reports
            // on this article's comments and reports on annotation items whose annotation belongs
            // to this article.
            this._context.Signalements.RemoveRange(this._context.Signalements.Where(t => t.Comment.ArticleId == id || t.AnnotationItem.Annotation.ArticleId == id));
            // Comment documents are removed explicitly alongside their comments instead of relying
            // on the comment removal.
            this._context.Documents.RemoveRange(article.Comments.SelectMany(t => t.CommentDocuments));
            this._context.Annotations.RemoveRange(article.Annotations);

            // This query collects the remaining documents tied to the article directly, to one of
            // its contributors, or to one of its annotation items. The comment documents were
            // already handled above.
            var docs = await this._context.Documents
                .Where(t => t.ArticleId == id || t.Contributor.ArticleId == id || t.AnnotationItem.Annotation.ArticleId == id)
                .ToListAsync();
            this._context.Documents.RemoveRange(docs);

            this._context.Articles.Remove(article);
            await this._context.SaveChangesAsync();

            return true;
        }

        /// <summary>
        /// Toggles whether the current user follows the article. If no follower row exists for this
        /// user one is created, otherwise the existing row is deleted.
        /// </summary>
        public async Task<bool> ToggleFollow(UserIdentity user, long id)
        {
            var article = await this._context.Articles
                .Include(t => t.Followers)
                .FirstOrDefaultAsync(t => t.Id == id)
                ?? throw new NotFoundException(DefaultErrors.ARTICLE_NOT_FOUND);

            var userSystem = await this._userService.GetCurrentUser(user);
            // The follower is matched on the user id from GetCurrentUser, not from the identity,
            // so both branches act on the same row.
            Follower? result = article.Followers.FirstOrDefault(t => t.UserId == userSystem.UserId);
            if (result == null)
            {
                var followUp = new Follower()
                {
                    UserId = userSystem.UserId,
                    CreatedAt = DateTime.UtcNow
                };
                // Adding the row to article.Followers links it to this article without setting an
                // article id by hand. AddAsync then marks it for insert.
                article.Followers.Add(followUp);
                await this._context.Followers.AddAsync(followUp);
            }
            else
            {
                this._context.Followers.Remove(result);
            }

            await this._context.SaveChangesAsync();
            return true;
        }


        /// <summary>
        /// Loads one article with its comments, contributors, owner, theme, documents, supporters,
        /// votes and followers, and maps it to a DTO. HasVoted and VideoUrl are then filled in on
        /// top of the mapping.
        /// </summary>
        public async Task<ArticleDto> Get(UserIdentity user, long id)
        {
            var article = await this._context.Articles
                .Include(t => t.Comments)
                .Include(t => t.Contributors)
                .ThenInclude(t => t.User)
                .Include(t => t.Owner)
                .Include(t => t.Theme)
                .Include(t => t.ArticleDocuments)
                .Include(t => t.Supporters).ThenInclude(t => t.User)
                .Include(t => t.Votes)
                .Include(t => t.Followers).ThenInclude(t => t.User)
                .FirstOrDefaultAsync(t => t.Id == id) ?? throw new NotFoundException("L'article est introuvable");
            var data = article.ToArticleDto();
            // HasVoted is checked against the identity's UserId directly, unlike most methods
            // here, which resolve the user through GetCurrentUser first.
            data.HasVoted = article.Votes.Any(t => t.UserId == user.UserId);
            // When the article has no VideoUrl of its own, the first attached document that
            // FileManager.IsVideo accepts becomes the video. A null Name is treated as an empty
            // name.
            if (string.IsNullOrEmpty(article.VideoUrl) && article.ArticleDocuments.Count(t => FileManager.IsVideo(t.Name ?? "")) > 0)
            {
                var document = article.ArticleDocuments.First(t => FileManager.IsVideo(t.Name ?? ""));
                data.VideoUrl = Path.Combine(this._options.CurrentValue.PublicUrl, document.Path ?? "");
            }

            return data;
        }

        public async Task<PaginationResult<ArticleLightDto>> GetAll(UserIdentity user, ListArticleRequest request)
        {
            var articles = await this._publicationDomain.ListAllArticles(user.UserId, request);
            return articles;
        }

        /// <summary>
        /// Returns every comment of an article, newest first, with author, likes and documents
        /// loaded. The caller's id is passed to the mapping along with the comments.
        /// </summary>
        public async Task<IEnumerable<CommentDto>> GetAllComment(UserIdentity userIdentity, long id)
        {
            // An unknown article id does not throw here; it simply yields an empty list.
            var data = await this._context.Comments
                .Where(t => t.ArticleId == id)
                .OrderByDescending(t => t.CreatedAt)
                .Include(c => c.User)
                .Include(c => c.LikeCommentaires)
                .Include(c => c.CommentDocuments)
                .ToListAsync();

            return data.ToCommentDto(userIdentity.UserId);
        }

        public async Task<bool> Update(UserIdentity user, long id, UpdateArticleRequest request)
        {
            await this._publicationDomain.UpdateArticle(user, id, request);
            return true;
        }

        public async Task<bool> FinanceArticle(UserIdentity user, long id, FinanceRequest request)
        {
            await this._publicationDomain.FinanceArticle(user, id, request);
            return true;
        }

        /// <summary>
        /// Records the current user as a pending contributor on an article and notifies the owner.
        /// Each user can contribute to a given article only once.
        /// </summary>
        public async Task<bool> SendRequestContribution(UserIdentity user, long articleId, ContributionRequest request)
        {
            var article = await this._context.Articles
                .Include(t => t.Contributors)
                .FirstOrDefaultAsync(t => t.Id == articleId) ?? throw new NotFoundException("L'article est introuvable");

            var userCurrent = await this._userService.GetCurrentUser(user);
            // The duplicate check looks at existing contributor rows of any status, so a rejected
            // contributor cannot send a new request either.
            var exists = article.Contributors.FirstOrDefault(t => t.UserId == userCurrent.UserId);
            if (exists != null)
                throw new BadRequestException("Vous avez déjà participé à cet article");

            var contribution = new Contributor
            {
                ArticleId = articleId,
                CreatedAt = DateTime.UtcNow,
                Email = request.Email,
                UserId = userCurrent.UserId,
                Resource = request.Resource,
                Fullname = request.Fullname,
                Links = request.Links,
                ContributorDocuments = await this._publicationDomain.ToDocuments(request.Documents, userCurrent.UserId, DocumentType.CONTRIBUTION),
                Status = Status.PENDING,
                UpdatedAt = DateTime.UtcNow
            };

            await this._context.Contributors.AddAsync(contribution);
            await this._context.SaveChangesAsync();

            // The owner's connection ids are read before the notification is saved; they are used
            // only for the live push below.
            var keys = this.ConnectionsOf(t => t == article.OwnerId);
            CreateNotificationRequest notification;

            notification = new CreateNotificationRequest()
            {
                ArticleId = article.Id,
                ReceiverId = article.OwnerId,
                SenderId = userCurrent.UserId,
                Subject = "Nouvelle contribution",
                Content = $"{userCurrent.Firstname + ' ' + userCurrent.Lastname} à participé à votre article {article.Title}",
                Category = NotificationCategory.CONTRIBUTION_REQUEST
            };
            // The stored notification is always written, whether or not the owner is online. This
            // gives an offline owner a record of the contribution.
            await this._notificationService.Save(notification);
            if (keys.Count() > 0) // if they are som open connection with this Id on signal R
            {
                foreach (string key in keys)
                {
                    // The live message carries the server's local time after a "|" separator, e.g.
                    // "… a participé à votre publication X|<time>".
                    string timedate = DateTime.Now.ToString();
                    await this._notificationHubContext.Clients
                    .Client(key)
                    .SendAsync(Constants.OnUserContribute, $"{userCurrent.Firstname} {userCurrent.Lastname}  a participé à votre publication {article.Title}"
                    + "|" + timedate);
                }
            }

            return true;
        }

        /// <summary>
        /// Lets the article owner settle a pending contribution. Once a contribution is APPROVED or
        /// REJECTED it is final and any further change throws.
        /// </summary>
        public async Task<bool> UpdateContributionStatus(UserIdentity user, long contributionId, UpdateStatusRequest request)
        {
            var contribution = await this._context.Contributors
                .Include(t => t.Article)
                .FirstOrDefaultAsync(t => t.Id == contributionId) ?? throw new NotFoundException("La contribution est introuvable");
            // Ownership is compared with the identity's UserId, not with a user loaded through
            // GetCurrentUser.
            if (contribution.Article.OwnerId != user.UserId)
                throw new ForbiddenException(DefaultErrors.OPERATION_IS_FORBIDDEN);
            if (contribution.Status == Status.APPROVED)
                throw new BadRequestException("La contribution a été déjà approuvé");
            if (contribution.Status == Status.REJECTED)
                throw new BadRequestException("La contribution a été déjà rejeté");

            // The new status is parsed by enum name. Enum.Parse is case-sensitive by default and
            // throws ArgumentException for a name that is not a Status member.
            contribution.Status = Enum.Parse<Status>(request.Status);
            await this._context.SaveChangesAsync();
            return true;
        }

        public async Task<IEnumerable<ThemeDto>> GetAllThemes()
        {
            var data = await this._context.Themes
                .ToListAsync();
            return data.ToThemeDto();
        }

        /// <summary>
        /// Sets an article's status by enum name, using the same parsing rules as
        /// UpdateContributionStatus. No check on the current status is made here.
        /// </summary>
        public async Task<bool> UpdateStatus(UserIdentity user, long id, UpdateStatusRequest request)
        {
            var article = await this._context.Articles
                .FirstOrDefaultAsync(t => t.Id == id) ?? throw new NotFoundException(DefaultErrors.ARTICLE_NOT_FOUND);

            article.Status = Enum.Parse<Status>(request.Status);
            await this._context.SaveChangesAsync();

            return true;
        }

        /// <summary>
        /// Reports a comment when isComment is true, or an annotation item otherwise. The report is
        /// created through the publication domain and the reported author is notified when known.
        /// </summary>
        public async Task<bool> SignalCommentOrAnnotation(UserIdentity user, long id, CreateSignalementRequest request, bool isComment = true)
        {
            var message = "";
            Domains.Models.NotificationContext? notification;
            if (isComment)
            {
                // A reason is required only when reporting a comment; reports on annotation items
                // are accepted without one.
                if (string.IsNullOrEmpty(request.Raison))
                {
                    throw new BadRequestException("Veuillez renseigner le motif du signalement");
                }

                if (isComment)
                {
                    var comment = await this._context.Comments
                        .Include(t => t.User)
                        .Include(t => t.Article)
                        .FirstOrDefaultAsync(t => t.Id == id) ?? throw new NotFoundException("Le commentaire est introuvable");

                    var author = comment.User;

                    // signalement commentaire 
                    var signalementDto = await this._publicationDomain
                        .CreateSignalement(user, request, false, comment.Id);

                    // notification
                    if (author != null)
                    {
                        message = $"a signalé votre commentaire sur l'article {comment.Article.Title}";
                        notification = new Domains.Models.NotificationContext
                        {
                            Message = message,
                            UserId = author?.UserId,
                            Type = NotificationType.SIGNALEMENT_REQUEST
                        };
                        await this._publicationDomain.SendNotification(user, notification);
                    }
                }
            }
            else
            {
                // Annotation items are looked up by their own id, and only the item's User is
                // loaded for the notification.
                var annotationItem = await this._context.AnnotationItems
                    .Include(t => t.User)
                    .FirstOrDefaultAsync(t => t.Id == id) ?? throw new NotFoundException("L'annotation est introuvable");

                // signalement annotation 
                var signalementDto = await this._publicationDomain
                    .CreateSignalement(user, request, true, annotationItem.Id);
                if (annotationItem.User != null)
                {
                    // The notification quotes the reported annotation's content in parentheses, so
                    // the author can tell which item was reported.
                    message = $"a signalé votre commentaire. ({annotationItem.Content})";
                    notification = new Domains.Models.NotificationContext
                    {
                        Message = message,
                        UserId = annotationItem.User.UserId,
                        Type = NotificationType.SIGNALEMENT_REQUEST
                    };
                    await this._publicationDomain.SendNotification(user, notification);
                }
            }
            return true;
        }

        /// <summary>
        /// Decides a report and tells the reported author. The status is stored only by the final
        /// SaveChangesAsync, so it is not kept if a notification call throws.
        /// </summary>
        public async Task<bool> ApproveOrRejectSignalement(UserIdentity user, long idSignalement, bool approve = true)
        {
            // Both possible targets are loaded with their article and author. A report points at
            // either a comment or an annotation item, and the other branch stays null.
            var signalement = await this._context.Signalements
                .Include(t => t.Comment).ThenInclude(t => t.Article)
                .Include(t => t.Comment).ThenInclude(t => t.User)
                .Include(t => t.AnnotationItem).ThenInclude(t => t.Annotation).ThenInclude(t => t.Article)
                .Include(t => t.AnnotationItem).ThenInclude(t => t.User)
                .FirstOrDefaultAsync(t => t.Id == idSignalement) ?? throw new NotFoundException("Le signalement est introuvable");

            signalement.Statut = approve ? ReportingStatus.APPROVED :
                ReportingStatus.REJECTED;
            // Article and author come from whichever target is present, with the comment taking
            // precedence over the annotation item.
            var article = signalement.Comment?.Article ?? signalement.AnnotationItem?.Annotation?.Article;
            var author = signalement.Comment?.User ?? signalement.AnnotationItem?.User;
            if (approve)
            {
                var auth_user = await this._userService.GetCurrentUser(user);
                // The message for an approved report prefers the free-text AutreRaison over the
                // RaisonSignalement enum. It is signed with the name and phone number of the user
                // who approved it.
                var data = $"Votre annonce intitulé {article?.Title ?? ""} a été retourné rectification pour " + "\n" +
                    $"{signalement?.AutreRaison ?? signalement?.RaisonSignalement?.ToString() ?? ""}" + "\n" +
                    $"Veuillez editer votre annonce pour rectification" + "\n" +
                    $"Notification envoyé par {auth_user?.Firstname + " " + auth_user?.Lastname + " (" + auth_user?.PhoneNumber + ")"}";

                await this.NotifyUsers(new List<User> { author }, "Un signalement a été signalé sur votre annonce : " + article?.Title ?? "",
                    data, article?.Id, NotificationCategory.INTERATION, Constants.OnSignalStatusChange);
            }
            else
            {
                // A rejected report still notifies the author, so they learn their content was
                // cleared.
                await this.NotifyUsers(new List<User> { author }, "Un signalement sur votre annonce a été rejeté : " + article?.Title ?? "",
                    $"Le signalement de votre contenu sur l'annonce {article?.Title ?? ""} a été rejeté", article?.Id, NotificationCategory.INTERATION, Constants.OnSignalStatusChange);
            }
            await this._context.SaveChangesAsync();
            return true;
        }

        public async Task<PaginationResult<ContributorLightDto>> GetAllContribution(UserIdentity user, ListContributionRequest request)
        {
            var data = await this._publicationDomain.ListAllContribution(user.UserId, request);
            return data;
        }

        /// <summary>
        /// Loads a single contribution with its article, user and documents. A missing id throws
        /// NotFoundException.
        /// </summary>
        public async Task<ContributorDto> GetContribution(UserIdentity userIdentity, long id)
        {
            var data = await this._context.Contributors
                .Include(t => t.Article)
                .Include(t => t.User)
                .Include(t => t.ContributorDocuments)
                .FirstOrDefaultAsync(t => t.Id == id) ?? throw new NotFoundException("La contribution est introuvable");

            var result = data.ToContributorDto();

            return result;
        }


        /// <summary>
        /// Sets, switches or clears the current user's like or dislike on a comment, one row per
        /// user and comment. Authors cannot react to their own comments.
        /// </summary>
        public async Task<bool> LikeOrDislikeCommentaire(UserIdentity user, long comId, bool like = true)
        {
            var userSystem = await this._userService.GetCurrentUser(user);

            var commentaire = await this._context.Comments
                .Include(t => t.LikeCommentaires)
                .FirstOrDefaultAsync(t => t.Id == comId)
                ?? throw new NotFoundException("Le commentaire est introuvable");

            if (userSystem.UserId == commentaire.UserId)
                throw new ForbiddenException(RuleYouCantLikeError());

            var likeCommentaire = commentaire.LikeCommentaires
                .FirstOrDefault(t => t.UserId == userSystem.UserId);
            // An existing row changes as follows: liking a liked comment removes the row, and
            // liking a disliked one sets Like to true. Disliking a liked comment sets Like to
            // false, and disliking a disliked one removes the row.
            if (likeCommentaire != null)
            {
                if (like && likeCommentaire.Like == true)
                {
                    this._context.LikeCommentaires.Remove(likeCommentaire);
                }
                else if (like && likeCommentaire.Like != true)
                {
                    likeCommentaire.Like = true;
                }
                else if (!like && likeCommentaire.Like == true)
                {
                    likeCommentaire.Like = false;
                }
                else if (!like && likeCommentaire.Like == false)
                {
                    this._context.LikeCommentaires.Remove(likeCommentaire);
                }
                else
                {
                    // This branch is reached only when like is false and the stored Like is
                    // neither true nor false.
                    throw new BadRequestException("l'action n'a pas encore été pris en compte");
                }
                await this._context.SaveChangesAsync();
            }
            else
            {
                // With no earlier reaction, a new row stores the requested value directly, true
                // for a like and false for a dislike.
                var newLike = new LikeCommentaire()
                {
                    CommentId = commentaire.Id,
                    UserId = userSystem.UserId,
                    Like = like
                };

                await this._context.LikeCommentaires.AddAsync(newLike);
                await this._context.SaveChangesAsync();
            }

            return true;
        }

        /// <summary>
        /// Records one committee vote on a pending project. A vote against must carry a comment,
        /// and the author of the article cannot vote on it.
        /// </summary>
        public async Task<bool> VoteProject(UserIdentity user, long articleId, bool aproved, string comment)
        {
            // The comment is passed through RemoveSpecialCharacters before both the emptiness
            // check and storage. A null or empty comment becomes "".
            string? commentValue = string.IsNullOrEmpty(comment) ? "" :
                comment.RemoveSpecialCharacters();
            if (!aproved && (string.IsNullOrEmpty(commentValue) || string.IsNullOrWhiteSpace(commentValue)))
            {
                throw new BadRequestException("Veuillez renseigner le commentaire pour cette notation");
            }

            var article = await this._context.Articles
                .Include(t => t.Owner)
                .Include(t => t.Votes)
                .ThenInclude(t => t.User)
                .FirstOrDefaultAsync(t => t.Id == articleId) ?? throw new NotFoundException(DefaultErrors.ARTICLE_NOT_FOUND);

            // Voting is allowed only while the article is PENDING. Any other status, including one
            // set by the sweep, is refused.
            if (article.Status != Status.PENDING)
                throw new BadRequestException(DefaultErrors.ARTICLE_STATUS_ARE_NOT_DRAFT);

            // The window ends 7 days after CreatedAt. For example, an article created at noon on
            // day 0 refuses votes from day 7 just after noon. At that point the sweep runs first,
            // and its status changes are already saved when the exception is thrown.
            if (article.CreatedAt.AddDays(7) < DateTime.UtcNow)
            {
                await this.UpdateProjectStatusAfter7Days();
                throw new VoteProjectForbiddenException(DefaultErrors.ARTICLE_IS_OVER);
            }

            var userClaim = await this._userService.GetCurrentUser(user);
            if (userClaim == null)
            {
                throw new UserNotFoundException("Utilisateur non trouvé. Veuillez vous authentifier");
            }

            bool IsCreator = article.OwnerId == userClaim.UserId;

            if (IsCreator)
            {
                throw new ForbiddenException("Vous ne pouvez pas noter votre annonce.");
            }

            // Each user may vote only once per article; the check reads the Votes loaded above.
            if (article.Votes.Any(t => t.UserId == userClaim.UserId))
                throw new BadRequestException("Vous avez déjà noté cette annonce.");

            var vote = new Vote
            {
                ArticleId = articleId,
                IsAproved = aproved,
                Comment = commentValue ?? "",
                CreatedAt = DateTime.UtcNow,
                UserId = userClaim.UserId
            };
            await this._context.Votes.AddAsync(vote);

            await this._context.SaveChangesAsync();
            // Running the sweep after every vote settles any other expired pending articles. The
            // article just voted on is still inside its window at this point.
            await this.UpdateProjectStatusAfter7Days();

            return true;
        }

        /// <summary>
        /// Closes every PENDING article whose 7-day window has passed. It approves or rejects each
        /// one by majority and notifies its owner.
        /// </summary>
        public async Task UpdateProjectStatusAfter7Days()
        {
            var articles = await this._context.Articles
                .Include(t => t.Owner)
                .Include(t => t.Votes)
                .Where(t => t.Status == Status.PENDING)
                .Where(t => t.CreatedAt.AddDays(7) < DateTime.UtcNow)
                .ToListAsync();

            // Each article is saved on its own. If a later article fails, the articles already
            // processed keep their new status.
            foreach (var article in articles)
            {
                // for default system
                var votesApproved = article.Votes.Where(t => t.IsAproved == true).ToList();

                int numberVotesApproved = votesApproved.Count();
                int numberVotesNotApproved = article.Votes.Where(t => t.IsAproved == false).Count();

                // Only a strict majority against rejects. For example, 2 for and 3 against gives
                // REJECTED, while 2 to 2, or no votes at all, gives APPROVED.
                if (numberVotesNotApproved > numberVotesApproved)
                {
                    article.Status = Status.REJECTED;
                    await this.NotifyUsers(new List<User> { article.Owner }, $"Votre projet {article.Title} n'a pas été validé",
                        $"Le comité n'a pas validé votre projet {article.Title} : {numberVotesApproved} vote(s) pour, {numberVotesNotApproved} vote(s) contre.",
                        article.Id, NotificationCategory.PROJECT, Constants.OnArticleStatusChange);
                }
                else // validate if 7 day
                {
                    article.Status = Status.APPROVED;

                    // send notification
                    await this.NotifyUsers(new List<User> { article.Owner }, $"Votre projet {article.Title} a été validé",
                        $"Votre projet {article.Title} est validé : {numberVotesApproved} vote(s) pour, {numberVotesNotApproved} vote(s) contre.",
                        article.Id, NotificationCategory.PROJECT, Constants.OnArticleStatusChange);
                }
                await this._context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Deletes a comment together with its reports, documents and likes. Only the comment's own
        /// author may delete it.
        /// </summary>
        public async Task<bool> DeleteComment(UserIdentity user, long id)
        {
            var comment = await this._context.Comments
                .Include(t => t.User)
                .Include(t => t.CommentDocuments)
                .Include(t => t.LikeCommentaires)
                .FirstOrDefaultAsync(t => t.Id == id)
                ?? throw new NotFoundException("Le commentaire est introuvable");

            var currentUser = await this._userService.GetCurrentUser(user);
            if (currentUser.UserId != comment.UserId)
                throw new ForbiddenException(DefaultErrors.OPERATION_IS_FORBIDDEN);

            string message = "Ce commentaire ne vous appartient plus";
            // The author's connections are read before the deletion. The author is then told on an
            // event named after the article id, e.g. "CommentDeleted42".
            var keys = this.ConnectionsOf(t => t == comment.UserId);

            // The subject text needs comment.User, which the Include above loads.
            var subject = $"{comment.User.Firstname} {comment.User.Lastname} a supprimé son commentaire";
            // Reports pointing at the comment are removed in the same save as the comment.
            this._context.Signalements.RemoveRange(this._context.Signalements.Where(t => t.CommentId == id));
            this._context.Comments.Remove(comment);
            this._context.Documents.RemoveRange(comment.CommentDocuments);
            this._context.LikeCommentaires.RemoveRange(comment.LikeCommentaires);
            await this._context.SaveChangesAsync();

            foreach (string key in keys)
            {
                await this._notificationHubContext.Clients
                .Client(key)
                .SendAsync($"CommentDeleted{comment.ArticleId}", message);
            }
            // When the author has no open connection, a stored notification is written instead of
            // a live push.
            if (keys.Count == 0)
                await this._notificationService.Save(new CreateNotificationRequest { Subject = subject, Content = message, ArticleId = comment.ArticleId, ReceiverId = comment.UserId, Category = NotificationCategory.INTERATION });

            return true;
        }

        /// <summary>
        /// Deletes a report by primary key through FindAsync. A missing key throws
        /// NotFoundException.
        /// </summary>
        public async Task<bool> DeleteSignal(UserIdentity user, long idSignal)
        {
            var exist = await this._context.Signalements.FindAsync(idSignal) ?? throw new NotFoundException("Reference du signalement non existant");
            this._context.Signalements.Remove(exist);
            await this._context.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// Sends a one-time voting reminder for each PENDING article still inside its 7-day window.
        /// The reminder goes to committee members who have not yet voted, and stored notifications
        /// are added for the voters and the owner.
        /// </summary>
        public async Task CreateVotingReminderNotification()
        {
            // The committee is every user with VoteEnabled and no DeletedAt, loaded once and
            // reused for all articles.
            var committee = await this._context.Users.Where(t => t.VoteEnabled && t.DeletedAt == null).ToListAsync();
            var draftArticles = await this._context.Articles
                .Include(t => t.Votes)
                .Where(t => t.Status == Status.PENDING)
                .Where(t => t.CreatedAt.AddDays(7) > DateTime.UtcNow)
                .ToListAsync();
            foreach (var article in draftArticles)
            {
                // Errors are caught per article and written to the console, so one failing article
                // does not stop the reminders for the others.
                try
                {
                    // HTML banner that is passed to NotifyUsers together with the body text as its
                    // last argument.
                    var head = $"<p style=\"margin-bottom:0px;English;v-text-anchor:middle;\" arcsize=\"8%\" stroke=\"false\" fillcolor=\"#000\">" +
                    $"<center style=\"color: white;font-family: Arial, sans-serif;font-size: 18px;line-height:20px;mso-line-height-rule:exactly;\"> Relevez le defi !" +
                    $"</center> </p>";
                    var data = $"Un projet est actuellement en cours pour être validé. Vous avez la possibilité de noter ce projet." +
                        $"En évaluant ce projet, vous contribuez à sélectionner un projet de qualité. Une validation nécessite l'acceptation de tous les critères demandés." +
                        $"Votre évaluation est essentielle pour soutenir ou rejeter le projet.";
                    // RemindVotingSent makes the reminder go out at most once per article. If an
                    // error happens before the save below, the flag stays false and a later run
                    // tries again.
                    if (!article.RemindVotingSent)
                    {
                        // Committee members who already voted on this article are filtered out of
                        // the reminder.
                        await this.NotifyUsers(committee.Where(t => !article.Votes.Any(v => v.UserId == t.UserId)), "Rappel de votation",
                            data, article.Id, NotificationCategory.PROJECT, Constants.OnVoting, head + data);

                        // SaveNotification article + votants

                        var users = article.Votes.Select(t => t.UserId).Append(article.OwnerId);
                        // Stored notifications go to each user who voted plus the owner. Together
                        // with the reminder to non-voters, this means every committee member and
                        // the owner hear about it.
                        foreach (var user in users)
                        {
                            var notification = new Domains.Entities.Notification
                            {
                                ReceiverId = user,
                                Subject = "Rappel de votation",
                                Content = data,
                                ArticleId = article.Id,
                                CreatedAt = DateTime.UtcNow,
                                UpdatedAt = DateTime.UtcNow,
                                Category = NotificationCategory.PROJECT,
                            };
                            await this._context.Notifications.AddAsync(notification);
                        }
                        // The flag is saved together with the new notification rows, so a reminder
                        // is never marked as sent without its stored notifications.
                        article.RemindVotingSent = true;
                        await this._context.SaveChangesAsync();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error sending notifications for article {article.Id}: {ex.Message}");
                }
            }
        }

    }
}
