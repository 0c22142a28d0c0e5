/*
 * Request body that carries only the new Content text of an annotation item.
 */
namespace Com.Brimedor.Domains.Models.Request;

public class UpdateAnnotationItemRequest
{
    public string Content { get; set; } = null!;
}
