using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using AutoMapper;
using Com.Brimedor.AppBuilders;
using Com.Brimedor.Domains;
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Domains.Options;
using Com.Brimedor.Exceptions;
using Com.Brimedor.Helpers;
using Com.Brimedor.Hubs;
using Com.Brimedor.Middlewares;
using Com.Brimedor.Middlewares.Interfaces;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Response;
using Com.Brimedor.Services.Interfaces;
using Com.Brimedor.Stores.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Stripe;

namespace Com.Brimedor.Services.Impls
{
    public partial class ArticleService : IArticleService
    {
        public async Task<bool> Comment(UserIdentity user, long id, CommentRequest request)
        {
            if (string.IsNullOrEmpty(request.Text) || string.IsNullOrEmpty(request.AnnotationText))
                throw new BadRequestException("Le commentaire et l'annotation ne doivent pas être vide");

            var article = await this._context.Articles
                .Include(t => t.Comments)
                .ThenInclude(t => t.Annotations)
                .FirstOrDefaultAsync(t => t.Id == id)
                ?? throw new NotFoundException("L'article est introuvable");
            var userSystem = await this._userService.GetCurrentUser(user);
            var comment = new Comment()
            {
                AnnotationChoice = request.AnnotationChoice,
                AnnotationText = request.AnnotationText,
                Author = $"{userSystem.LastName} {userSystem.FirstName}",
                CreatedAt = DateTime.UtcNow,
                Designation = request.Text,
                Status = CommentStatus.Approved,
                ArticleId = id,
                LikeCount = 0,
                DislikeCount = 0,
                UpdatedAt = DateTime.UtcNow
            };
            await this._context.Comments.AddAsync(comment);

            comment.Helper = new()
            {
                CommentId = comment.Id,
                UserId = userSystem.Id
            };

            await this._context.Commentaires.AddAsync(comment.Helper);
            await this._context.SaveChangesAsync();
            await this._userLogService.Save(VerbType.Comment, "annotation", comment.Id, userSystem.Id);
            article.CommentCount = article.Comments.Count();
            await this._context.SaveChangesAsync();

            return true;
        }

        public async Task<ArticleDto> Create(UserIdentity user, CreateArticleRequest request)
        {
            // calcul du funding goal lorsque un montant en espèce et que le nombre de personne est renseigné
            if (request.amount > 0 && request.numberGoalContributor > 0)
            {
                request.fundingGoal = (request.numberGoalContributor * request.amount);
            }
            var article = await this._publicationDomain.CreateArticle(user, request);
            return this._mapper.Map<ArticleDto>(article);
        }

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


        public async Task<bool> Delete(long id)
        {
            var article = await this._context.Articles
                .Include(t => t.Contributors)
                .Include(t => t.ArticleMedias)
                .Include(t => t.ArticleThemes)
                .Include(t => t.Comments)
                .Include(t => t.SignalContributions)
                .Include(t => t.Documents)
                .Include(t => t.Videos)
                .FirstOrDefaultAsync(t => t.Id == id)
                ?? throw new NotFoundException("L'article est introuvable");

            var acc = await this._context.Helps.Where(t => t.ArticleId == id).FirstOrDefaultAsync();

            this._context.Contributors.RemoveRange(article.Contributors);
            this._context.ArticleMedias.RemoveRange(article.ArticleMedias);
            this._context.ArticleThemes.RemoveRange(article.ArticleThemes);
            this._context.Comments.RemoveRange(article.Comments);
            this._context.SignalContributions.RemoveRange(article.SignalContributions);
            this._context.Documents.RemoveRange(article.Documents);
            this._context.Videos.RemoveRange(article.Videos);

            if (acc != null)
            {
                var annotations = await this._context.Annotations
                    .Where(t => t.AccountId == acc.Id)
                    .ToListAsync();
                this._context.Annotations.RemoveRange(annotations);

                var docs = await this._context.AnnotationDocuments
                    .Where(t => t.AccountId == acc.Id)
                    .ToListAsync();
                this._context.AnnotationDocuments.RemoveRange(docs);

                var videos = await this._context.AnnotationVideos
                    .Where(t => t.AccountId == acc.Id)
                    .ToListAsync();
                this._context.AnnotationVideos.RemoveRange(videos);
                this._context.Helps.Remove(acc);
            }

            this._context.Articles.Remove(article);
            await this._context.SaveChangesAsync();

            return true;
        }

        public async Task<bool> ToggleFollow(UserIdentity user, long id)
        {
            var article = await this._context.Articles
                .Include(t => t.FollowUpUsers)
                .FirstOrDefaultAsync(t => t.Id == id)
                ?? throw new NotFoundException(DefaultErrors.ARTICLE_NOT_FOUND);

            var userSystem = await this._userService.GetCurrentUser(user);
            FollowUp? result = article.FollowUpUsers.FirstOrDefault(t => t.UserId == userSystem.Id);
            if (result == null)
            {
                var followUp = new FollowUp()
                {
                    UserId = userSystem.Id,
                    IsFollowingArticle = true
                };
                article.FollowUpUsers.Add(followUp);
                await this._context.FollowUps.AddAsync(followUp);
            }
            else
            {
                result.IsFollowingArticle = !result.IsFollowingArticle;
            }

            await this._context.SaveChangesAsync();
            return true;
        }


        public async Task<ArticleDto> Get(UserIdentity user, long id)
        {
            var article = await this._context.Articles
                .Include(t => t.Comments)
                .Include(t => t.Contributors)
                .Include(t => t.Videos)
                .Include(t => t.Category)
                .Include(t => t.Documents)
                .Include(t => t.SignalContributions)
                .Include(t => t.ArticleThemes).ThenInclude(t => t.Theme)
                .Include(t => t.FollowUpUsers)
                .Include(t => t.ArticleMedias).ThenInclude(t => t.Media)
                .FirstOrDefaultAsync(t => t.Id == id) ?? throw new NotFoundException("L'article est introuvable");
            var data = this._mapper.Map<ArticleDto>(article);
            if (article.Videos.Count() > 0)
            {
                data.VideoUrl = Path.Combine(this._options.CurrentValue.PublicUrl, article.Videos.FirstOrDefault()?.Url ?? "");
                data.VideoNotAutomaticallyFetched = true;
            }
            else if (article.Documents.Count(t => MiscHelpers.AcceptedTypes.Contains(t.Title?.GetMimeType() ?? "")) > 0)
            {
                var document = article.Documents.First(t => MiscHelpers.AcceptedTypes.Contains(t.Title?.GetMimeType() ?? ""));
                data.VideoUrl = Path.Combine(this._options.CurrentValue.PublicUrl, document.Title ?? "");
                data.VideoNotAutomaticallyFetched = false;
            }

            return data;
        }

        public async Task<PaginationResult<ArticleLightDto>> GetAll(UserIdentity user, ListArticleRequest request)
        {
            var articles = await this._publicationDomain.ListAllArticles(user.UserId, request);
            return articles;
        }

        public async Task<IEnumerable<CommentDto>> GetAllComment(UserIdentity userIdentity, long id)
        {
            var data = await this._context.Comments
                .Where(t => t.ArticleId == id)
                .OrderByDescending(t => t.CreatedAt)
                .Include(c => c.Helper).ThenInclude(t => t.User)
                .ToListAsync();

            return this._mapper.Map<IEnumerable<CommentDto>>(data);
        }

        public async Task<bool> Update(UserIdentity user, long id, UpdateArticleRequest request)
        {
            await this._publicationDomain.UpdateAnnotation(user, id, request);
            return true;
        }

        public async Task<bool> FinanceArticle(UserIdentity user, long id, FinanceRequest request)
        {
            await this._publicationDomain.FinanceArticle(user, id, request);
            return true;
        }

        public async Task<bool> SendRequestContribution(UserIdentity user, long articleId, ContributionRequest request)
        {
            var article = await this._context.Articles
                .Include(t => t.Contributors)
                .FirstOrDefaultAsync(t => t.Id == articleId) ?? throw new NotFoundException("L'article est introuvable");

            var userCurrent = await this._userService.GetCurrentUser(user);
            var exists = article.Contributors.FirstOrDefault(t => t.Email == userCurrent.Email);
            if (exists != null)
                throw new BadRequestException("Vous avez déjà participé à cet article");

            var contribution = new Contributor
            {
                ArticleId = articleId,
                CreatedAt = DateTime.UtcNow,
                Email = userCurrent.Email,
                Message = request.Message,
                Phone = userCurrent.PhoneNumber,
                Name = $"{userCurrent.FirstName} {userCurrent.LastName}",
                Status = ContributionStatus.Pending,
                IsContributeFunding = request.IsContributeFunding,
                Amount = request.AmountFunding,
                IsContributeItem = request.IsContributeItem,
                Item = request.Item,
                Category = request.Category,
                Logistic = request.Logistic,
                IsContributeService = request.IsContributeService,
                Service = request.Service,
                UpdatedAt = DateTime.UtcNow
            };

            await this._context.Contributors.AddAsync(contribution);
            await this._context.SaveChangesAsync();
            await this._userLogService.Save(VerbType.Contribute, "request_contribution", articleId, userCurrent.Id);

            var keys = UserConnectionHelper.GetUserCon(article.Email);
            Domains.Entities.Notification smsNotify;

            smsNotify = new Domains.Entities.Notification()
            {
                ChangeId = article.Id,
                UserId = article.UserId,
                CreatedAt = DateTime.UtcNow,
                Message = $"{userCurrent.FirstName + ' ' + userCurrent.LastName} à participé à votre article {article.Title}",
                IsRead = NotificationReadStatus.NotRead,
                Status = NotificationStatus.Valid,
                Type = NotificationType.Contribution,
                UpdatedAt = DateTime.UtcNow
            };
            await this._context.Notifications.AddAsync(smsNotify);
            await this._context.SaveChangesAsync();
            if (keys.Count() > 0) // if they are som open connection with this Id on signal R
            {
                foreach (string key in keys)
                {
                    string timedate = DateTime.Now.ToString();
                    await this._notificationHubContext.Clients
                    .Client(key)
                    .SendAsync("Message", $"{userCurrent.FirstName} {userCurrent.LastName}  a participé à votre publication {article.Title}"
                    + "|" + smsNotify.Id + "|" + timedate);
                }
            }

            return true;
        }

        public async Task<bool> UpdateContributionStatus(UserIdentity user, long contributionId, UpdateStatusRequest request)
        {
            var contribution = await this._context.Contributors
                .Include(t => t.Article)
                .FirstOrDefaultAsync(t => t.Id == contributionId) ?? throw new NotFoundException("La contribution est introuvable");
            if (contribution.Status == ContributionStatus.Approved)
                throw new BadRequestException("La contribution a été déjà approuvé");
            if (contribution.Status == ContributionStatus.Denied)
                throw new BadRequestException("La contribution a été déjà rejeté");

            contribution.Status = request.Status;
            await this._context.SaveChangesAsync();
            return true;
        }

        public async Task<IEnumerable<ThemeDto>> GetAllThemes()
        {
            var data = await this._context.Themes
                .ToListAsync();
            return this._mapper.Map<IEnumerable<ThemeDto>>(data);
        }

        public async Task<bool> UpdateStatus(UserIdentity user, long id, UpdateStatusRequest request)
        {
            var contribution = await this._context.Contributors
                .Include(t => t.Article)
                .FirstOrDefaultAsync(t => t.Id == id) ?? throw new NotFoundException("La contribution est introuvable");
            if (contribution.Status == ContributionStatus.Approved)
                throw new BadRequestException("La contribution a été déjà approuvée");
            if (contribution.Status == ContributionStatus.Denied)
                throw new BadRequestException("La contribution a été déjà rejetée");

            contribution.Status = request.Status;
            await this._context.SaveChangesAsync();

            return true;
        }

        public async Task<bool> SignalCommentOrAnnotation(UserIdentity user, long id, CreateSignalementRequest request, bool isComment = true)
        {
            var message = "";
            Domains.Models.NotificationContext? notification;
            if (isComment)
            {
                if (request.TypeSignalement == TypeSignalement.Signalement && string.IsNullOrEmpty(request.Reason))
                {
                    throw new BadRequestException("Veuillez renseigner le motif du signalement");
                }

                if (isComment)
                {
                    var comment = await this._context.Comments
                        .Include(t => t.Helper).ThenInclude(t => t.User)
                        .Include(t => t.Article)
                        .FirstOrDefaultAsync(t => t.Id == id) ?? throw new NotFoundException("Le commentaire est introuvable");

                    var userSystem = await this._userService.GetCurrentUser(user);
                    var currentUserComment = comment.Helper.User;

                    comment.TypeSignalement = request.TypeSignalement;
                    comment.SignalOrReported = true;
                    comment.Author = $"{userSystem.LastName} {userSystem.FirstName}";

                    // signalement commentaire 
                    var signalementDto = await this._publicationDomain
                        .CreateSignalement(user, request, false, comment.Id);

                    // notification
                    if (request.TypeSignalement == TypeSignalement.Signalement)
                    {
                        message = $"a signalé votre commentaire sur l'article {comment.Article.Title}";
                        notification = new Domains.Models.NotificationContext
                        {
                            Message = message,
                            UserId = currentUserComment?.Id,
                            Type = Domains.Entities.NotificationType.Signalement
                        };
                        await this._publicationDomain.SendNotification(user, notification);
                    }
                }
            }
            else
            {
                var annotation = await this._context.Annotations
                    .Include(t => t.Contributor)
                    .Include(t => t.Account)
                    .Include(t => t.Article)
                    .FirstOrDefaultAsync(t => t.Id == id) ?? throw new NotFoundException("L'annotation est introuvable");

                var userSystem = await this._userService.GetCurrentUser(user);
                var creator = annotation.Contributor;
                annotation.AnnotationType = AnnotationType.ContributionSignal;
                annotation.ContributorId = creator?.Id;
                annotation.CreatorEmail = user.Identifier;
                annotation.CreatorPhone = user.PhoneNumber;
                annotation.CreatorName = $"{userSystem.FirstName} {userSystem.LastName}";
                await this._context.SaveChangesAsync();

                // signalement annotation 
                var signalementDto = await this._publicationDomain
                    .CreateSignalement(user, request, true, annotation.Id);
                if (annotation.Contributor != null)
                {
                    message = $"a signalé votre commentaire. ({annotation.Designation})";
                    notification = new Domains.Models.NotificationContext
                    {
                        Message = message,
                        UserId = annotation.Contributor.Id,
                        Type = Domains.Entities.NotificationType.Signalement
                    };
                    await this._publicationDomain.SendNotification(user, notification);
                }
            }
            return true;
        }

        public async Task<bool> ApproveOrRejectSignalement(UserIdentity user, long idSignalement, bool approve = true)
        {
            var signalement = await this._context.SignalContributions
                .Include(t => t.Article).ThenInclude(t => t.Category)
                .Include(t => t.Article).ThenInclude(t => t.ArticleMedias).ThenInclude(t => t.Media)
                .Include(t => t.Article).ThenInclude(t => t.Documents)
                .FirstOrDefaultAsync(t => t.Id == idSignalement) ?? throw new NotFoundException("Le signalement est introuvable");

            signalement.Status = approve ? SignalStatus.Approve :
                SignalStatus.Reject;
            if (approve)
            {
                var auth_user = await this._userService.GetCurrentUser(user);
                var data = $"Votre annonce intitulé {signalement.Article?.Title ?? ""} a été retourné rectification pour " + "\n" +
                    $"{signalement?.Description ?? ""}" + "\n" +
                    $"Veuillez editer votre annonce pour rectification" + "\n" +
                    $"Notification envoyé par {auth_user?.FirstName + " " + auth_user?.LastName + " (" + auth_user?.PhoneNumber + ")"}";

                this._notificationHelper.SendEmail(new Services.FcmOptions()
                {
                    Data = NotificationStructure.HmtlTemplated(data),
                    EmailObject = MailSubjectConstant.SendReponse(signalement?.Article?.Title ?? "", auth_user),
                    Subject = MailSubjectConstant.SendReponse(signalement?.Article?.Title ?? "", auth_user),
                    Title = "Un signalement a été signalé sur votre annonce : " + signalement?.Article?.Title ?? "",
                    UserIds = new List<long?> { signalement?.Article?.UserId },
                    ChangeId = signalement?.Article?.Id,
                    Type = FcmNotificationType.Signal
                });
            }
            await this._context.SaveChangesAsync();
            return true;
        }

        public async Task<PaginationResult<ContributorLightDto>> GetAllContribution(UserIdentity user, ListContributionRequest request)
        {
            var data = await this._publicationDomain.ListAllContribution(user.UserId, request);
            return data;
        }

        public async Task<ContributorDto> GetContribution(UserIdentity userIdentity, long id)
        {
            var data = await this._context.Contributors
                .Include(t => t.Article)
                .FirstOrDefaultAsync(t => t.Id == id) ?? throw new NotFoundException("La contribution est introuvable");

            var result = this._mapper.Map<ContributorDto>(data);
            result.IsMine = data.Article?.UserId == userIdentity.UserId;

            return result;
        }


        public async Task<bool> LikeOrDislikeCommentaire(UserIdentity user, long comId, bool like = true)
        {
            var userSystem = await this._userService.GetCurrentUser(user);

            var commentaire = await this._context.Comments
                .Include(t => t.Helper).ThenInclude(t => t.User)
                .Include(t => t.LikeDislikeCommentaires)
                .FirstOrDefaultAsync(t => t.Id == comId
                 && t.IsComment == true)
                ?? throw new NotFoundException("Le commentaire est introuvable");

            if (userSystem.Id == commentaire.Helper.User.Id)
                throw new ForbiddenException(RuleYouCantLikeError());

            var likeCommentaire = commentaire.LikeDislikeCommentaires
                .FirstOrDefault(t => t.UserId == userSystem.Id);
            if (likeCommentaire != null)
            {
                if (like && likeCommentaire.Like == true)
                {
                    commentaire.LikeCount -= 1;
                    int diff = commentaire.LikeCount - commentaire.DislikeCount;
                    commentaire.Score = ((float)diff / (commentaire.LikeCount + commentaire.DislikeCount)) * 100;
                    likeCommentaire.Like = false;
                }
                else if (like && likeCommentaire.Like != true)
                {
                    commentaire.LikeCount += 1;
                    commentaire.DislikeCount -= 1;
                    int diff = commentaire.LikeCount - commentaire.DislikeCount;
                    commentaire.Score = ((float)diff / (commentaire.LikeCount + commentaire.DislikeCount)) * 100;
                    likeCommentaire.Like = true;
                }
                else if (!like && likeCommentaire.Like == true)
                {
                    commentaire.LikeCount -= 1;
                    commentaire.DislikeCount += 1;
                    int diff = commentaire.LikeCount - commentaire.DislikeCount;
                    commentaire.Score = ((float)diff / (commentaire.LikeCount + commentaire.DislikeCount)) * 100;
                    likeCommentaire.Like = false;
                }
                else if (!like && likeCommentaire.Like == false)
                {
                    commentaire.DislikeCount -= 1;
                    int diff = commentaire.LikeCount - commentaire.DislikeCount;
                    commentaire.Score = ((float)diff / (commentaire.LikeCount + commentaire.DislikeCount)) * 100;
                    likeCommentaire.Like = true;
                }
                else
                {
                    throw new BadRequestException("l'action n'a pas encore été pris en compte");
                }
                await this._context.SaveChangesAsync();
            }
            else
            {
                var likeHelper = new LikeDislikeCommentaire()
                {
                    CommentaireId = commentaire.Id,
                    UserId = userSystem.Id,
                    Like = like
                };
                if (like)
                    commentaire.LikeCount += 1;
                else
                    commentaire.DislikeCount += 1;
                int diff = commentaire.LikeCount - commentaire.DislikeCount;
                commentaire.Score = ((float)diff / (commentaire.LikeCount + commentaire.DislikeCount)) * 100;

                await this._context.LikeDislikeCommentaires.AddAsync(likeHelper);
                await this._context.SaveChangesAsync();
            }
            await this._userLogService.Save(like ? VerbType.Like : VerbType.Hate, "like_dislike_comment", commentaire.Id);

            return true;
        }

        public async Task<bool> VoteProject(UserIdentity user, long articleId, bool aproved, string comment)
        {
            string? commentValue = string.IsNullOrEmpty(comment) ? "" :
                StringHelper.RemoveSpecialCharacteres(comment);
            if (!aproved && (string.IsNullOrEmpty(commentValue) || string.IsNullOrWhiteSpace(commentValue)))
            {
                throw new BadRequestException("Veuillez renseigner le commentaire pour cette notation");
            }

            var article = await this._context.Articles
                .Include(t => t.ArticleThemes)
                    .ThenInclude(t => t.Theme)
                .Include(t => t.Category)
                .Include(t => t.Village)
                .Include(t => t.User)
                .Include(t => t.Votes)
                .ThenInclude(t => t.User)
                .FirstOrDefaultAsync(t => t.Id == articleId) ?? throw new NotFoundException(DefaultErrors.ARTICLE_NOT_FOUND);

            if (article.Status != ArticleStatus.Draft)
                throw new BadRequestException(DefaultErrors.ARTICLE_STATUS_ARE_NOT_DRAFT);

            if (article.ExpiredAt == null || article.ExpiredAt.Value.ToUniversalTime() < DateTimeOffset.UtcNow)
            {
                await this.UpdateProjectStatusAfter7Days();
                throw new VoteProjectForbiddenException(DefaultErrors.ARTICLE_IS_OVER);
            }

            var userClaim = await this._userService.GetCurrentUser(user);
            if (userClaim == null)
            {
                throw new UserNotFoundException("Utilisateur non trouvé. Veuillez vous authentifier");
            }

            bool IsCreator = article.UserId == userClaim.Id &&
                article.User.ApprovalLocked == false;

            if (IsCreator)
            {
                throw new ForbiddenException("Vous ne pouvez pas noter votre annonce.");
            }

            var vote = new ProjectVote
            {
                ArticleId = articleId,
                Aproved = aproved,
                Comment = commentValue ?? "",
                CreatedAt = DateTime.UtcNow,
                CreatorId = userClaim.Id
            };
            await this._context.Votes.AddAsync(vote);

            await this._context.SaveChangesAsync();
            await this.UpdateProjectStatusAfter7Days();

            return true;
        }

        public async Task UpdateProjectStatusAfter7Days()
        {
            var articles = await this._context.Articles
                .Include(t => t.Category)
                .Include(t => t.Votes)
                .Include(t => t.ArticleMedias).ThenInclude(t => t.Media)
                .Where(t => t.Status == ArticleStatus.Draft)
                .Where(t => t.ExpiredAt != null && t.ExpiredAt >= DateTime.UtcNow)
                .ToListAsync();

            foreach (var article in articles)
            {
                var result = await this._publicationDomain.VoteProcess(article.Id);
                await this._context.SaveChangesAsync();

                if ((result.IsValid == VoteAutomaticalReply.NotValidated) && 
                    article.Block == BlockType.Stop)
                {
                    var motifs = await this._context.VoteMotifs.Where(t => t.UserId == null).ToListAsync();
                    motifs.ForEach(val => val.UserId = article.UserId);
                    this._context.VoteMotifs.AddRange(motifs);
                    await this._context.SaveChangesAsync();

                    var _hash = MotifsHelper.UniqueHashOrigin;
                    var _hashStatus = article.Status == ArticleStatus.NotValidated;
                    var _moti_exists = motifs.FirstOrDefault(t => t.HashOrigin == _hash && t.Done == _hashStatus);

                    // for now choose one of motif for more clean process
                    if (_moti_exists == null)
                    {
                        var motif = new VoteMotif()
                        {
                            ArticleId = article.Id,
                            UserId = article.UserId,
                            CreatedAt = DateTime.UtcNow,
                            Done = _hashStatus,
                            CreatorId = article.UserId,
                            TextToSend = article.Status == ArticleStatus.NotValidated ? motifs[18].TextToSend :
                                motifs[17].TextToSend,
                            HashOrigin = _hash
                        };
                        this._context.VoteMotifs.Add(motif);
                        await this._context.SaveChangesAsync();
                    }
                    continue;
                }

                // for default system
                var votesApproved = article.Votes.Where(t => t.Aproved == true).ToList();

                int numberVotesApproved = votesApproved.Count();
                int numberVotesNotApproved = article.Votes.Where(t => t.Aproved == false).Count();

                var _output = result.IsValid == VoteAutomaticalReply.Accepted ? MotifsHelper.Accepted(numberVotesApproved,
                    numberVotesNotApproved) : MotifsHelper.NotValidated(numberVotesApproved ,
                    numberVotesNotApproved );

                if (result.IsValid == VoteAutomaticalReply.NotValidated)
                {
                    article.Status = ArticleStatus.NotValidated;
                    var notification_send = this._notificationHelper.SendEmail(new Services.FcmOptions()
                    {
                        Data = NotificationStructure.HmtlTemplated(_output.Notification),
                        EmailObject = MailContent.NotifyEmailObject(_output.Message),
                        Subject = MailContent.NotifyEmailObject(_output.Message),
                        Title = _output.Message,
                        UserIds = new List<long?> { article.UserId },
                        ChangeId = article.Id,
                        Type = FcmNotificationType.Signal
                    });
                }
                else // validate if 7 day
                {
                    article.Status = ArticleStatus.Validated;

                    // send notification
                    string? image = ImageHelper.GetFileFirstAvalaibleImage(article.ArticleMedias.Select(t => t.Media).ToList());
                    var notification_send = this._notificationHelper.SendEmail(new Services.FcmOptions()
                    {
                        Data = NotificationStructure.HmtlTemplated(_output.Notification),
                        EmailObject = MailContent.NotifyEmailObject(_output.Message),
                        Subject = MailContent.NotifyEmailObject(_output.Message),
                        Title = _output.Message,
                        ImageUrl = image,
                        UserIds = new List<long?> { article.UserId },
                        ChangeId = article.Id,
                        Type = FcmNotificationType.Signal
                    });     
                    article.Block = BlockType.Stop; /// STOP BLOCKING FROM NOW ON
                }
                await this._context.SaveChangesAsync();
            }
        }

        public async Task<bool> DeleteComment(UserIdentity user, long id)
        {
            var comment = await this._context.Comments
                .Include(t => t.Helper).ThenInclude(t => t.User)
                .Include(t => t.Additionals)
                .Include(t => t.LikeDislikeCommentaires)
                .FirstOrDefaultAsync(t => t.Id == id)
                ?? throw new NotFoundException("Le commentaire est introuvable");

            var currentUser = await this._userService.GetCurrentUser(user);
            if (currentUser.Id != comment.Helper.User.Id)
                throw new ForbiddenException(DefaultErrors.OPERATION_IS_FORBIDDEN);

            string message = "Ce commentaire ne vous appartient plus";
            var comments = UserConnectionHelper.GetUserCon(comment.Helper.User.Email);

            var notifications = $"{comment.Author} a supprimé son commentaire";
            this._context.Commentaires.Remove(comment.Helper);
            this._context.Comments.Remove(comment);
            this._context.MessageUsers.RemoveRange(comment.Additionals);
            this._context.LikeDislikeCommentaires.RemoveRange(comment.LikeDislikeCommentaires);
            await this._context.SaveChangesAsync();

            foreach (string key in comments)
            {
                await this._commentHubContext.Clients
                .Client(key)
                .SendAsync($"CommentDeleted{comment.ArticleId}", message);
            }
            await this._notificationDisconnected.NotifyDisconnectedUserAsync(comment.Helper.UserId, notifications);

            return true;
        }

        public async Task<bool> DeleteSignal(UserIdentity user, long idSignal)
        {
            var exist = await this._context.SignalContributions.FindAsync(idSignal) ?? throw new NotFoundException("Reference du signalement non existant");
            this._context.SignalContributions.Remove(exist);
            await this._context.SaveChangesAsync();
            return true;
        }

        public async Task CreateVotingReminderNotification()
        {
            var draftArticles = await this._context.Articles
                .Include(t => t.Notifications)
                .Include(t => t.Votes)
                .Where(t => t.Status == ArticleStatus.Draft)
                .Where(t => t.ExpiredAt != null && t.ExpiredAt - DateTime.UtcNow <= TimeSpan.FromDays(7))
                .ToListAsync();
            foreach (var article in draftArticles)
            {
                try
                {
                    var head = $"<p style=\"margin-bottom:0px;English;v-text-anchor:middle;\" arcsize=\"8%\" stroke=\"false\" fillcolor=\"#000\">" +
                    $"<center style=\"color: white;font-family: Arial, sans-serif;font-size: 18px;line-height:20px;mso-line-height-rule:exactly;\"> Relevez le defi !" +
                    $"</center> </p>";
                    var data = $"Un projet est actuellement en cours pour être validé. Vous avez la possibilité de noter ce projet." +
                        $"En évaluant ce projet, vous contribuez à sélectionner un projet de qualité. Une validation nécessite l'acceptation de tous les critères demandés." +
                        $"Votre évaluation est essentielle pour soutenir ou rejeter le projet.";
                    if (article.Notifications.Count(t => t.Type == NotificationType.Remainder) == 0)
                    {
                        await this._notificationHelper.NotifyUsers(new Services.FcmOptions
                        {
                            ChangeId = article.Id,
                            Type = FcmNotificationType.Remainder,
                            Data = NotificationStructure.HmtlTemplated(head + data + MailContent.EmailNotification),
                            ImageUrl = null,
                            EmailObject = "Relevez le defi !",
                            Title = "Rappel de votation",
                            UserIds = article.Votes.Select(t => t.UserId).ToList()
                        });

                        // SaveNotification article + votants

                        var users = article.Votes.Select(t => t.UserId).Append(article.UserId);
                        foreach (var user in users)
                        {
                            var notification = new Domains.Entities.Notification
                            {
                                UserId = user,
                                Message = data,
                                ArticleId = article.Id,
                                CreatedAt = DateTime.UtcNow,
                                UpdatedAt = DateTime.UtcNow,
                                Type = NotificationType.Remainder,
                            };
                            await this._context.Notifications.AddAsync(notification);
                        }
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
