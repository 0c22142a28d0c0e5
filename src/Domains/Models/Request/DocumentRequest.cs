/*
 * Describes one document given either by URL or as Base64 content, with an optional Id and a name.
 */
using System.ComponentModel.DataAnnotations;
using Com.Brimedor.Infrastructure.Helpers;

namespace Com.Brimedor.Domains.Models.Request;

public class DocumentRequest
{
    public long? Id { get; set; }
    
    public string Name { get; set; }
    
    /// <summary>
    /// Both properties carry the same ExclusiveProperty arguments naming SourceUrl and
    /// ContentBase64, and its message asks for exactly one of the two.
    /// </summary>
    [ExclusiveProperty(
        "SourceUrl",
        "ContentBase64",
        ErrorMessage = "Spécifiez exactement une source URL ou un contenu Base64. Non pas les deux.")]
    public string SourceUrl { get; set; }

    [ExclusiveProperty(
        "SourceUrl",
        "ContentBase64",
        ErrorMessage = "Spécifiez exactement une source URL ou un contenu Base64. Non pas les deux.")]
    public string ContentBase64 { get; set; }
}
