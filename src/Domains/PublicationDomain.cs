using com.brimedor.Models;
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.DTOs;
using Com.Brimedor.Domains.DTOs.Assemblers;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Models;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Entities;
using Com.Brimedor.Exceptions;
using Com.Brimedor.Helpers;
using Com.Brimedor.Infrastructure;
using Com.Brimedor.Infrastructure.Helpers;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Response;
using Com.Brimedor.Services.Impls;
using Com.Brimedor.Services.Interfaces;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Stripe;

namespace Com.Brimedor.Domains;

/// <summary>
/// The article work that ArticleService hands on: creating, listing, updating and funding
/// articles, contributions, reports and notifications, and the file uploads.
/// </summary>
public partial class PublicationDomain
{
    private readonly BrimedorContext _context;
    private readonly AppSettings _settings;
    private readonly INotificationService _notificationService;
    private readonly IHubContext<SocketHub> _hubContext;
    private readonly SocketService _socketService;

    public PublicationDomain(BrimedorContext context, IOptions<AppSettings> options, INotificationService notificationService,
        IHubContext<SocketHub> hubContext, SocketService socketService)
    {
        _context = context;
        // Options.Value is read once here, so this instance keeps the settings it was built with.
        _settings = options.Value;
        _notificationService = notificationService;
        _hubContext = hubContext;
        _socketService = socketService;
    }

    /// <summary>
    /// Builds a pending article owned by the caller, fills it through SetArticle, saves it, then
    /// loads Owner and Theme so the returned entity carries them.
    /// </summary>
    public async Task<Article> CreateArticle(UserIdentity user, CreateArticleRequest request)
    {
        // CreatedAt is set only here; UpdateArticle sets UpdatedAt instead.
        var article = new Article { OwnerId = user.UserId, Status = Status.PENDING, CreatedAt = DateTime.UtcNow };
        await SetArticle(article, request, user.UserId);
        await _context.Articles.AddAsync(article);
        await _context.SaveChangesAsync();
        // The references load by the foreign keys just saved, OwnerId from the caller and ThemeId
        // from SetArticle.
        await _context.Entry(article).Reference(a => a.Owner).LoadAsync();
        await _context.Entry(article).Reference(a => a.Theme).LoadAsync();
        return article;
    }

    /// <summary>
    /// Writes the request onto the article: its live fields, the status when given, the draft cover,
    /// and the documents and sources it adds (those without an Id).
    /// </summary>
    public async Task UpdateArticle(UserIdentity user, long id, UpdateArticleRequest request)
    {
        var article = await _context.Articles.FirstOrDefaultAsync(a => a.Id == id)
            ?? throw new NotFoundException(DefaultErrors.ARTICLE_NOT_FOUND);
        // SetArticle assigns every plain field from the request, so a field left out of an update
        // is cleared, not kept.
        await SetArticle(article, request, user.UserId);
        // The status is parsed by member name; an unknown name makes Enum.Parse throw an
        // ArgumentException, and no change is saved.
        if (!string.IsNullOrEmpty(request.Status))
            article.Status = Enum.Parse<Status>(request.Status);
        // The draft cover goes to CoverImageDraft, kept apart from CoverImage, which SetArticle
        // sets from CoverBase64.
        if (!string.IsNullOrEmpty(request.CoverBase64Draft))
            article.CoverImageDraft = await SaveCover(request.CoverBase64Draft);
        article.UpdatedAt = DateTime.UtcNow;
        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Owner, Theme, documents and votes are included because the light DTO mapping reads them from
    /// each row.
    /// </summary>
    public async Task<PaginationResult<ArticleLightDto>> ListAllArticles(string userId, ListArticleRequest request)
    {
        var query = _context.Articles
            .Include(a => a.Owner)
            .Include(a => a.Theme)
            .Include(a => a.ArticleDocuments)
            .Include(a => a.Votes)
            .AsQueryable();
        // Both sides are lowered, so the search matches regardless of case; it looks in title or
        // description.
        if (!string.IsNullOrEmpty(request.Search))
            query = query.Where(a => a.Title.ToLower().Contains(request.Search.ToLower()) || a.Description.ToLower().Contains(request.Search.ToLower()));
        // A null list gives a null count, and null > 0 is false, so null and empty lists both skip
        // this filter.
        if (request.Status?.Count > 0)
        {
            // Each name is parsed before the query runs; one unknown name throws and nothing is
            // listed.
            var statuses = request.Status.Select(Enum.Parse<Status>).ToList();
            query = query.Where(a => statuses.Contains(a.Status));
        }
        if (!string.IsNullOrEmpty(request.OwnerId))
            query = query.Where(a => a.OwnerId == request.OwnerId);
        if (request.ThemeId != null)
            query = query.Where(a => a.ThemeId == request.ThemeId);
        // Resources are stored comma-joined (Article's mapping), so they are matched in SQL.
        if (request.Resources?.Count > 0)
        {
            // In PostgreSQL, && is array overlap, so an article matches when any of its resources
            // is among the requested ones, e.g. stored "A,B" against [B, C]. The interpolated
            // array becomes a query parameter, and this id query stays unexecuted, folding into
            // the main query as a subquery.
            var ids = _context.Articles.FromSql($"SELECT * FROM \"Articles\" WHERE string_to_array(\"Resources\", ',') && {request.Resources.ToArray()}").Select(a => a.Id);
            query = query.Where(a => ids.Contains(a.Id));
        }

        // Newest first; ToPaginationList counts all matches, then reads one page.
        var page = await query.OrderByDescending(a => a.CreatedAt).ToPaginationList(request.Page, request.PageSize);
        // Only the user id is filled into the identity handed to the mapping.
        return page.ToArticleLightDto(new UserIdentity { UserId = userId });
    }

    /// <summary>
    /// Counts a card payment once, when Stripe says its intent succeeded.
    /// </summary>
    public async Task FinanceArticle(UserIdentity user, long id, FinanceRequest request)
    {
        // Only the article's existence is checked here; the caller is not compared with the owner.
        var article = await _context.Articles.FirstOrDefaultAsync(a => a.Id == id)
            ?? throw new NotFoundException(DefaultErrors.ARTICLE_NOT_FOUND);
        // A payment intent already recorded on a supporter is refused, so one payment is counted
        // once.
        if (await _context.Supporters.AnyAsync(s => s.StripePaymentId == request.PaymentIntentId))
            throw new BadRequestException("Ce paiement a déjà été pris en compte");

        PaymentIntent intent;
        try
        {
            // A new client per call, pointed at the API base from settings.
            var client = new StripeClient(_settings.StripeApiKey, apiBase: _settings.StripeApiBase);
            intent = await new PaymentIntentService(client).GetAsync(request.PaymentIntentId);
        }
        catch (StripeException e)
        {
            // A failed Stripe call becomes a 400 with Stripe's own message when it gives one, else
            // the exception's.
            throw new BadRequestException(e.StripeError?.Message ?? e.Message);
        }
        if (intent.Status != "succeeded")
            throw new BadRequestException("Le paiement n'a pas abouti");

        // Stripe amounts are in the smallest currency unit, so 2550 becomes 25.5.
        var amount = intent.Amount / 100f;
        // The database takes no support under 5.
        if (amount < 5)
            throw new BadRequestException("Un soutien est de 5 au moins");
        // The supporter is the caller, and the intent id is stored for the duplicate check above.
        await _context.Supporters.AddAsync(new Supporter
        {
            UserId = user.UserId, ArticleId = id, FundAmount = amount, StripePaymentId = intent.Id, CreatedAt = DateTime.UtcNow
        });
        // The supporter row and the new total are written by the same save, so they change
        // together.
        article.FundingCollected += amount;
        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Contribution, its article's owner and theme, and its documents are loaded for the light DTO
    /// mapping.
    /// </summary>
    public async Task<PaginationResult<ContributorLightDto>> ListAllContribution(string userId, ListContributionRequest request)
    {
        var query = _context.Contributors
            .Include(c => c.Article).ThenInclude(a => a.Owner)
            .Include(c => c.Article).ThenInclude(a => a.Theme)
            .Include(c => c.ContributorDocuments)
            .AsQueryable();
        if (!string.IsNullOrEmpty(request.Search))
            query = query.Where(c => c.Fullname.ToLower().Contains(request.Search.ToLower()) || c.Email.ToLower().Contains(request.Search.ToLower()));
        if (request.Status?.Count > 0)
        {
            var statuses = request.Status.Select(Enum.Parse<Status>).ToList();
            query = query.Where(c => statuses.Contains(c.Status));
        }
        if (request.ArticleId != null)
            query = query.Where(c => c.ArticleId == request.ArticleId);
        // Here Resource is one value per row, so it is matched with an IN list, unlike the article
        // filter's array overlap.
        if (request.Resources?.Count > 0)
            query = query.Where(c => request.Resources.Contains(c.Resource));
        if (!string.IsNullOrEmpty(request.UserId))
            query = query.Where(c => c.UserId == request.UserId);
        // Filters on the owner of the contribution's article, not on the contributor.
        if (!string.IsNullOrEmpty(request.OwnerId))
            query = query.Where(c => c.Article.OwnerId == request.OwnerId);

        var page = await query.OrderByDescending(c => c.CreatedAt).ToPaginationList(request.Page, request.PageSize);
        return page.ToContributorLightDto();
    }

    public async Task<SignalementDto> CreateSignalement(UserIdentity user, CreateSignalementRequest request, bool isAnnotation, long id)
    {
        // The id names a comment or, when isAnnotation is set, an annotation item; the other link
        // stays null. An empty Raison leaves no reason, and any free text goes in AutreRaison.
        var signalement = new Signalement
        {
            RaisonSignalement = string.IsNullOrEmpty(request.Raison) ? null : Enum.Parse<ReportingReason>(request.Raison),
            AutreRaison = request.AutreRaison,
            Statut = ReportingStatus.PENDING,
            UserId = user.UserId,
            CommentId = isAnnotation ? null : id,
            AnnotationItemId = isAnnotation ? id : null,
            CreatedAt = DateTime.UtcNow
        };
        await _context.Signalements.AddAsync(signalement);
        await _context.SaveChangesAsync();
        return signalement.ToSignalementDto();
    }

    /// <summary>
    /// Saves the notification, its text led by the caller's name, and pushes it on the receiver's
    /// sockets as a report on their content.
    /// </summary>
    public async Task SendNotification(UserIdentity user, NotificationContext notification)
    {
        // FindAsync gives null for an unknown sender; the names then come out empty and the text
        // starts with spaces.
        var sender = await _context.Users.FindAsync(user.UserId);
        var content = $"{sender?.Firstname} {sender?.Lastname} {notification.Message}";
        await _notificationService.Save(new CreateNotificationRequest
        {
            Subject = notification.Type.ToString(),
            Content = content,
            Category = NotificationCategory.INTERATION,
            SenderId = user.UserId,
            ReceiverId = notification.UserId
        });
        List<string> keys;
        // Sockets maps connection id to user id; the map is shared by every request, so it is read
        // under its lock and copied, and the sends happen after the lock is released.
        lock (_socketService.Sockets) keys = _socketService.Sockets.Where(s => s.Value == notification.UserId).Select(s => s.Key).ToList();
        // A receiver with several open connections gets the push on each.
        foreach (var key in keys)
            await _hubContext.Clients.Client(key).SendAsync(Constants.OnArticleOwnerSignal, content);
    }

    /// <summary>
    /// One document per request; a Base64 content is stored as a file under the documents folder.
    /// </summary>
    public async Task<List<Document>> ToDocuments(List<DocumentRequest> requests, string userId, DocumentType type)
    {
        var documents = new List<Document>();
        // A null list is read as empty, so no documents are made.
        foreach (var request in requests ?? [])
        {
            documents.Add(new Document
            {
                Name = request.Name,
                SourceUrl = request.SourceUrl,
                Path = string.IsNullOrEmpty(request.ContentBase64) ? null : await SaveFile(request.ContentBase64, Path.GetExtension(request.Name)),
                UserId = userId,
                Type = type,
                CreatedAt = DateTime.UtcNow
            });
        }
        return documents;
    }

    /// <summary>
    /// Shared by create and update; it writes every request field onto the entity, which the caller
    /// then saves.
    /// </summary>
    private async Task SetArticle(Article article, ArticleRequest request, string userId)
    {
        article.Title = request.Title;
        article.Description = request.Description;
        article.FundingAmount = request.FundingAmount;
        article.ThemeId = request.ThemeId;
        // An empty regime gives null; an unknown name throws.
        article.Regime = string.IsNullOrEmpty(request.Regime) ? null : Enum.Parse<Regime>(request.Regime);
        article.IsFundingRequest = request.IsFundingRequest;
        // A null list becomes empty; each given name must parse, or the call throws.
        article.Formats = request.Formats?.Select(Enum.Parse<Format>).ToList() ?? [];
        article.OtherFormat = request.OtherFormat;
        article.Resources = request.Resources ?? [];
        article.OtherResource = request.OtherResource;
        article.ProposalId = request.ProposalId;
        article.DescriptionProposition = request.DescriptionProposition;
        article.TokenUri = request.TokenUri;
        article.TokenId = request.TokenId;
        article.VideoUrl = request.VideoUrl;
        article.AudioUrl = request.AudioUrl;
        article.StartDate = request.StartDate;
        // The cover is replaced only when a new one is sent; otherwise the stored path stays.
        if (!string.IsNullOrEmpty(request.CoverBase64))
            article.CoverImage = await SaveCover(request.CoverBase64);
        // Documents with an Id already exist and are skipped; only new ones are built and added.
        foreach (var document in await ToDocuments(request.Documents?.Where(d => d.Id == null).ToList(), userId, DocumentType.ARTICLE))
            article.ArticleDocuments.Add(document);
        // Sources go into the same ArticleDocuments collection, told apart from documents by their
        // Type.
        foreach (var document in await ToDocuments(request.Sources?.Where(d => d.Id == null).ToList(), userId, DocumentType.ARTICLESOURCE))
            article.ArticleDocuments.Add(document);
    }

    /// <summary>
    /// A cover comes as a data URI ("data:image/png;base64,...").
    /// </summary>
    private static async Task<string> SaveCover(string dataUri)
    {
        // Serialize gives the Base64 part and the extension; the dot is added here for SaveFile.
        var cover = dataUri.Serialize();
        return await SaveFile(cover.Base64, "." + cover.Extension);
    }

    private static async Task<string> SaveFile(string base64, string extension)
    {
        // A fresh GUID name, so an upload never overwrites another, whatever its original name.
        var name = $"{Guid.NewGuid()}{extension}";
        await FileManager.Upload(base64, Constants.DOCUMENT_FOLDER + "/", name);
        // The stored path is relative to the documents folder, which Program serves as static
        // files.
        return Path.Combine(Constants.DOCUMENT_FOLDER, name);
    }
}
