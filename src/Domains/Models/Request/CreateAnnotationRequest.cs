/*
 * Request body for a new annotation: Content is required, while the id, text and DocumentRequest
 * sources are optional.
 */
namespace Com.Brimedor.Domains.Models.Request;

public class CreateAnnotationRequest
{
    public string? AnnotationId { get; set; }
    public string? AnnotationText { get; set; }
    public string Content { get; set; } = null!;
    public List<DocumentRequest>? Sources { get; set; }
}
