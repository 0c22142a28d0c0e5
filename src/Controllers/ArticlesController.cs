/*
 * Exposes HTTP endpoints for articles and their contributions, funding, follows, votes, status
 * changes, comments, annotations and reports, plus a list of themes. Each action binds its input
 * from the route, query string, form or body, calls one awaited method on IArticleService or
 * IAnnotationService, and wraps the result in a 200 response. Most actions also pass an identity.
 * Anonymous-friendly actions pass the Caller property, and the rest pass UserIdentity from the
 * base controller.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Com.Brimedor.Domains.Attributes;
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.DTOs.Assemblers;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Infrastructure.Helpers;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Response;
using Com.Brimedor.Services.Interfaces;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using AllowAnonymousAttribute = Microsoft.AspNetCore.Authorization.AllowAnonymousAttribute;

namespace Com.Brimedor.Controllers;

/// <summary>
/// The [controller] token makes the prefix "Articles". Routes below that start with "/"
/// (contribution and Themes) are absolute, so they sit at the site root instead of under this
/// prefix.
/// </summary>
[Route("[controller]")]
[ApiController]
public class ArticlesController : BaseController
{
	/// <summary>
	/// Serves every action here except the annotation reads and edits. Reports against annotation
	/// items also go through this service, not the annotation service.
	/// </summary>
	private readonly IArticleService _articleService;
	/// <summary>
	/// Used only by the actions in the annotation region.
	/// </summary>
	private readonly IAnnotationService _annotationService;

	/// <summary>
	/// The dependency injection container supplies these parameters. The constructor keeps the
	/// services.
	/// </summary>
	public ArticlesController(
		ILogger<ArticlesController> logger,
		IArticleService articleService,
		IAnnotationService annotationService,
		IWebHostEnvironment env
		)
	{
		_articleService = articleService;
		_annotationService = annotationService;
	}

	/// <summary>
	/// The caller on actions open to anonymous callers, who carry no role claim.
	/// </summary>
	private UserIdentity Caller => User.Identity?.IsAuthenticated == true ? UserIdentity : new UserIdentity();

	/// <summary>
	/// Open to anonymous callers, so it passes Caller rather than UserIdentity.
	/// </summary>
	[AllowAnonymous]
	[HttpGet("{id}")]
	[ProducesResponseType(typeof(ArticleDto), 200)]
	public async Task<IActionResult> Get(long id)
	{
		return Ok(await _articleService.Get(Caller, id));
	}

	[Authorize()]
	[HttpPost()]
	[ProducesResponseType(typeof(ArticleDto), 200)]
	public async Task<IActionResult> Create([FromBody] CreateArticleRequest request)
	{
		// Create, like the other Authorize actions, passes UserIdentity directly instead of going
		// through the Caller fallback.
		return Ok(await _articleService.Create(UserIdentity, request));
	}

	[HttpPut("upload/{id}")]
	[ProducesResponseType(typeof(bool), 200)]
	public async Task<IActionResult> Upload(long id, [FromForm] UploadArticleFilesRequest request)
	{
		// The multipart form request is converted with ToUploadFilesRequest before the service
		// sees it.
		return Ok(await _articleService.Upload(UserIdentity, id, request.ToUploadFilesRequest()));
	}

	[HttpPut("upload_by_part/{id}")]
	[ProducesResponseType(typeof(bool), 200)]
	public async Task<IActionResult> UploadByPart(long id, [FromForm] UploadArticleFilesByPartRequest request)
	{
		// Unlike Upload, this route hands its form request to the service unchanged.
		return Ok(await _articleService.UploadBypart(UserIdentity, id, request));
	}

	[HttpPost("concat_file/{id}")]
	[ProducesResponseType(typeof(bool), 200)]
	public async Task<IActionResult> ConcatFile(long id, [FromForm] ConcatFileRequest request)
	{
		// Takes its input from form fields, while Create and Update read a JSON body.
		return Ok(await _articleService.ConcatFile(UserIdentity, id, request));
	}

	[Authorize()]
	[HttpPut("{id}")]
	[ProducesResponseType(typeof(bool), 200)]
	public async Task<IActionResult> Update(long id, [FromBody] UpdateArticleRequest request)
	{
		return Ok(await _articleService.Update(UserIdentity, id, request));
	}

	[AllowAnonymous]
	[HttpGet()]
	[ProducesResponseType(typeof(PaginationResult<ArticleLightDto>), 200)]
	public async Task<IActionResult> GetAll([FromQuery] ListArticleRequest request)
	{
		// The list filters come from the query string through [FromQuery] and are bound into one
		// ListArticleRequest.
		return Ok(await _articleService.GetAll(Caller, request));
	}

	[Authorize()]
	[HttpDelete("{id}")]
	[ProducesResponseType(typeof(bool), 200)]
	public async Task<IActionResult> Delete(long id)
	{
		// Only the article id reaches the service; no identity is passed.
		return Ok(await _articleService.Delete(id));
	}

	#region contribution
	[AllowAnonymous]
	[HttpGet("/contribution/{id}")]
	[ProducesResponseType(typeof(ContributorDto), 200)]
	public async Task<IActionResult> GetContribution(long id)
	{
		// The leading slash gives this route the path "/contribution/{id}", outside the Articles
		// prefix.
		return Ok(await _articleService.GetContribution(Caller, id));
	}

	[AllowAnonymous]
	[HttpGet("/contribution")]
	[ProducesResponseType(typeof(PaginationResult<ContributorLightDto>), 200)]
	public async Task<IActionResult> GetAllContribution([FromQuery] ListContributionRequest request)
	{
		return Ok(await _articleService.GetAllContribution(Caller, request));
	}

	[Authorize()]
	[HttpPost("{id}/contribute")]
	[ProducesResponseType(typeof(bool), 200)]
	public async Task<IActionResult> Contribute(long id, [FromBody] ContributionRequest request)
	{
		// The contribution request is posted under the article path, while reads and status
		// changes of contributions use the root-level "/contribution" routes.
		return Ok(await _articleService.SendRequestContribution(UserIdentity, id, request));
	}

	[Authorize()]
	[HttpPut("/contribution/{id}/update-status")]
	[ProducesResponseType(typeof(bool), 200)]
	public async Task<IActionResult> UpdateContributionStatus(long id, [FromBody] UpdateStatusRequest request)
	{
		// This route and UpdateStatus near the end of the class share the UpdateStatusRequest body
		// but call different service methods: this one acts on a contribution id, the other on an
		// article id.
		return Ok(await _articleService.UpdateContributionStatus(UserIdentity, id, request));
	}
	#endregion

	#region finance
	[Authorize()]
	[HttpPost("{id}/support")]
	[ProducesResponseType(typeof(bool), 200)]
	public async Task<IActionResult> Support(long id, [FromBody] FinanceRequest request)
	{
		// The route segment is "support", but the call goes to FinanceArticle with the parsed
		// FinanceRequest.
		return Ok(await _articleService.FinanceArticle(UserIdentity, id, request));
	}
	#endregion

	#region toggle
	[Authorize()]
	[HttpPost("{id}/toggle-follow")]
	[ProducesResponseType(typeof(bool), 200)]
	public async Task<IActionResult> ToggleFollow(long id)
	{
		// Takes no body; each call leaves the switch between following and not following to the
		// service.
		return Ok(await _articleService.ToggleFollow(UserIdentity, id));
	}

	[Authorize()]
	[HttpPost("{id}/voter")]
	[ProducesResponseType(typeof(bool), 200)]
	public async Task<IActionResult> VoterProjet(long id, [FromBody] VoteRequest request)
	{
		// The VoteRequest is unpacked here, so the service receives only the Aproved flag and the
		// Comment text.
		return Ok(await _articleService.VoteProject(UserIdentity, id, request.Aproved, request.Comment));
	}
	#endregion

	[Authorize()]
	[HttpPut("{id}/update-status")]
	[ProducesResponseType(typeof(bool), 200)]
	public async Task<IActionResult> UpdateStatus(long id, [FromBody] UpdateStatusRequest request)
	{
		return Ok(await _articleService.UpdateStatus(UserIdentity, id, request));
	}

	#region comment
	[Authorize()]
	[HttpPost("{id}/comment")]
	[ProducesResponseType(typeof(bool), 200)]
	public async Task<IActionResult> Comment(long id, [FromBody] CommentRequest request)
	{
		// The comment body is posted under the article id taken from the route.
		return Ok(await _articleService.Comment(UserIdentity, id, request));
	}

	[AllowAnonymous]
	[HttpGet("{id}/comment")]
	[ProducesResponseType(typeof(List<CommentDto>), 200)]
	public async Task<IActionResult> GetAllComment(long id)
	{
		// Open to anonymous callers through Caller, while posting a comment requires Authorize.
		return Ok(await _articleService.GetAllComment(Caller, id));
	}

	[Authorize()]
	[HttpPost("{id}/like-dislike-comment")]
	[ProducesResponseType(typeof(bool), 200)]
	public async Task<IActionResult> LikeOrDislikeComment(long id, [FromBody] LikerRequest request)
	{
		// Only the IsLike flag is read from the body. The route id goes to the service as the
		// target of the like or dislike.
		return Ok(await _articleService.LikeOrDislikeCommentaire(UserIdentity, id, request.IsLike));
	}

	[Authorize()]
	[HttpDelete("{id}/comment/{idComment}")]
	[ProducesResponseType(typeof(bool), 200)]
	public async Task<IActionResult> DeleteComment(long idComment)
	{
		// The {id} segment only shapes the URL; the action binds only idComment, which is all that
		// reaches the service.
		return Ok(await _articleService.DeleteComment(UserIdentity, idComment));
	}
	#endregion

	#region annotation
	[AllowAnonymous]
	[HttpGet("{articleId}/annotation/{annotationId}")]
	[ProducesResponseType(typeof(AnnotationDto), 200)]
	public async Task<IActionResult> GetAnnotation(long articleId, long annotationId)
	{
		// The articleId segment is bound but not used, so the annotation is looked up by its own
		// id alone.
		return Ok(await _annotationService.GetById(Caller, annotationId));
	}

	[AllowAnonymous]
	[HttpGet("{articleId}/annotation")]
	[ProducesResponseType(typeof(AnnotationDto), 200)]
	public async Task<IActionResult> GetAnnotationBy(long articleId, [FromQuery] string slug, [FromQuery] string text)
	{
		// The slug takes priority. For example, "?slug=a&text=b" looks up by slug "a", and text is
		// used only when slug is absent.
		return Ok(slug != null ? await _annotationService.GetBySlug(Caller, articleId, slug) : await _annotationService.GetByText(Caller, articleId, text));
	}

	/// <summary>
	/// The literal "all" segment outranks the {annotationId} parameter in ASP.NET Core routing, so
	/// GET ".../annotation/all" reaches this action and not GetAnnotation.
	/// </summary>
	[AllowAnonymous]
	[HttpGet("{articleId}/annotation/all")]
	[ProducesResponseType(typeof(PaginationResult<AnnotationDto>), 200)]
	public async Task<IActionResult> GetAllAnnotations(long articleId, [FromQuery] ListAnnotationRequest request)
	{
		return Ok(await _annotationService.GetAll(Caller, articleId, request));
	}

	[AllowAnonymous]
	[HttpPost("{articleId}/annotation")]
	[ProducesResponseType(typeof(bool), 200)]
	public async Task<IActionResult> CreateAnnotation(long articleId, [FromBody] CreateAnnotationRequest request)
	{
		// Allowed anonymously and given Caller, so an unauthenticated request reaches
		// CreateOrAddItem with an empty UserIdentity. Editing and deleting items below require
		// Authorize.
		return Ok(await _annotationService.CreateOrAddItem(Caller, articleId, request));
	}

	[Authorize()]
	[HttpPut("{articleId}/annotation/{annotationItemId}")]
	[ProducesResponseType(typeof(bool), 200)]
	public async Task<IActionResult> UpdateAnnotation(long annotationItemId, [FromBody] UpdateAnnotationItemRequest request)
	{
		// The articleId segment is not bound, so the item is addressed by annotationItemId alone.
		return Ok(await _annotationService.UpdateItem(UserIdentity, annotationItemId, request));
	}

	[Authorize()]
	[HttpPut("{articleId}/annotation/{annotationItemId}/update-status")]
	[ProducesResponseType(typeof(bool), 200)]
	public async Task<IActionResult> UpdateStatusAnnotation(long annotationItemId, [FromBody] UpdateAnnotationItemStatusRequest request)
	{
		return Ok(await _annotationService.UpdateItemStatus(UserIdentity, annotationItemId, request));
	}

	[Authorize()]
	[HttpDelete("{articleId}/annotation/{annotationId}")]
	[ProducesResponseType(typeof(bool), 200)]
	public async Task<IActionResult> DeleteAnnotation(long annotationId)
	{
		// Removes a whole annotation by its id. DeleteAnnotationItem below removes a single item
		// through its own route under "annotation/item".
		return Ok(await _annotationService.Delete(UserIdentity, annotationId));
	}

	[Authorize()]
	[HttpDelete("{articleId}/annotation/item/{annotationItemId}")]
	[ProducesResponseType(typeof(bool), 200)]
	public async Task<IActionResult> DeleteAnnotationItem(long annotationItemId)
	{
		return Ok(await _annotationService.DeleteItem(UserIdentity, annotationItemId));
	}

	[Authorize()]
	[HttpPost("{id}/like-dislike-annotationitem")]
	[ProducesResponseType(typeof(bool), 200)]
	public async Task<IActionResult> LikeOrDislikeAnnotationItem(long id, [FromBody] LikerRequest request)
	{
		// Like the comment variant, it reads only IsLike from the body and passes the route id as
		// the target item.
		return Ok(await _annotationService.LikeOrDislikeAnnotationItem(UserIdentity, id, request.IsLike));
	}
	#endregion

	#region signalement
	[Authorize()]
	[HttpPost("{id}/annotation/{idAnnotationItem}/signal")]
	[ProducesResponseType(typeof(bool), 200)]
	public async Task<IActionResult> SignalAnnotation(long idAnnotationItem, CreateSignalementRequest request)
	{
		// Both report routes share one service method. This route passes false as the final
		// argument, while the comment route relies on that parameter's default. The request has no
		// [FromBody]; [ApiController] infers the body source for this complex type.
		return Ok(await _articleService.SignalCommentOrAnnotation(UserIdentity, idAnnotationItem, request, false));
	}

	[Authorize()]
	[HttpPost("{id}/comment/{idComment}/signal")]
	[ProducesResponseType(typeof(bool), 200)]
	public async Task<IActionResult> SignalComment(long idComment, CreateSignalementRequest request)
	{
		return Ok(await _articleService.SignalCommentOrAnnotation(UserIdentity, idComment, request));
	}

	[Authorize()]
	[HttpPut("signal/{idSignal}/approve")]
	[ProducesResponseType(typeof(bool), 200)]
	public async Task<IActionResult> ApproveSignalement(long idSignal)
	{
		// Approve and reject share one service method: approve uses the default for the final
		// argument, and reject passes false.
		return Ok(await _articleService.ApproveOrRejectSignalement(UserIdentity, idSignal));
	}

	[Authorize()]
	[HttpDelete("signal/{idSignal}")]
	[ProducesResponseType(typeof(bool), 200)]
	public async Task<IActionResult> DeleteSignal(long idSignal)
	{
		// Removes a report by its id through DeleteSignal, separate from approving or rejecting
		// it.
		return Ok(await _articleService.DeleteSignal(UserIdentity, idSignal));
	}

	[HttpPut("signal/{idSignal}/reject")]
	[ProducesResponseType(typeof(bool), 200)]
	public async Task<IActionResult> RejectSignalement(long idSignal)
	{
		// Same call as ApproveSignalement, except that false is passed as the final argument.
		return Ok(await _articleService.ApproveOrRejectSignalement(UserIdentity, idSignal, false));
	}
	#endregion

	[AllowAnonymous]
	[HttpGet("/Themes")]
	[ProducesResponseType(typeof(List<ThemeDto>), 200)]
	public async Task<IActionResult> GetAllThemes()
	{
		// The absolute route "/Themes" sits outside the Articles prefix. The call takes no
		// identity, so the list does not depend on the caller.
		return Ok(await _articleService.GetAllThemes());
	}
}
