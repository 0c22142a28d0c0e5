/*
 * Declares the article workflow: create, read, page, update and delete articles, plus comments,
 * following, financing, contribution requests and their status, reports on comments or
 * annotations, likes, voting, file uploads and two parameterless voting tasks. Most members take
 * the calling UserIdentity with an article or related id and return a bool.
 */
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Response;

namespace Com.Brimedor.Services.Interfaces;

public interface IArticleService
{
    public Task<ArticleDto> Create(UserIdentity user, CreateArticleRequest request);
    /// <summary>
    /// The nullable ArticleDto return means callers must handle a null result.
    /// </summary>
    public Task<ArticleDto?> Get(UserIdentity user, long id);
    public Task<PaginationResult<ArticleLightDto>> GetAll(UserIdentity user, ListArticleRequest request);
    public Task<bool> Update(UserIdentity user,long id, UpdateArticleRequest request);
    /// <summary>
    /// Unlike the other delete and update members, Delete takes no UserIdentity, so no caller is
    /// passed in.
    /// </summary>
    public Task<bool> Delete(long id);
    //comments 
    public Task<bool> Comment(UserIdentity user,long id, CommentRequest request);
    public Task<IEnumerable<CommentDto>> GetAllComment(UserIdentity userIdentity, long id);
    //Follow|unfollow
    public Task<bool> ToggleFollow(UserIdentity user, long id);
    //finance
    public Task<bool> FinanceArticle(UserIdentity user, long id, FinanceRequest request);
    //contribution
    public Task<bool> UpdateContributionStatus(UserIdentity user, long contributionId, UpdateStatusRequest request);
    /// <summary>
    /// Takes no caller or id, so the same theme list comes back whatever the context.
    /// </summary>
    public Task<IEnumerable<ThemeDto>> GetAllThemes();

    //status
    public Task<bool> UpdateStatus(UserIdentity user, long id, UpdateStatusRequest request);
    //Signalement
    public Task<bool> SignalCommentOrAnnotation(UserIdentity user, long id, CreateSignalementRequest request, bool isComment = true);
    public Task<bool> SendRequestContribution(UserIdentity userIdentity, long articleId, ContributionRequest request);
    public Task<PaginationResult<ContributorLightDto>> GetAllContribution(UserIdentity user, ListContributionRequest request);
    /// <summary>
    /// Callers that leave out approve pass true and approve the report.
    /// </summary>
    public Task<bool> ApproveOrRejectSignalement(UserIdentity user, long idSignalement, bool approve = true);
    public Task<ContributorDto?> GetContribution(UserIdentity userIdentity, long id);
    /// <summary>
    /// Callers that leave out like pass true and record a like.
    /// </summary>
    public Task<bool> LikeOrDislikeCommentaire(UserIdentity user, long comId, bool like = true);

    //Voting
    public Task<bool> VoteProject(UserIdentity user, long articleId, bool approved, string comment);

    //after 7 days update project that has no vote
    public Task UpdateProjectStatusAfter7Days();

    public Task<bool> DeleteComment(UserIdentity user, long id);

    public Task<bool> DeleteSignal(UserIdentity userIdentity, long idSignal);
    /// <summary>
    /// Upload sends one UploadFilesRequest, while UploadBypart and ConcatFile take their own
    /// request types against the same article id.
    /// </summary>
    public Task<bool> Upload(UserIdentity user, long id, UploadFilesRequest request);
    /// <summary>
    /// Like UpdateProjectStatusAfter7Days, takes no caller or id and returns no value.
    /// </summary>
    public Task CreateVotingReminderNotification();

    public Task<bool> UploadBypart(UserIdentity user, long id, UploadArticleFilesByPartRequest request);

    public Task<bool> ConcatFile(UserIdentity user, long id, ConcatFileRequest request);
}
