/*
 * Holds a comment's text, which Required makes mandatory, and optional source documents.
 */
using System.ComponentModel.DataAnnotations;
using Com.Brimedor.Infrastructure.Helpers;

namespace Com.Brimedor.Domains.Models.Request;

public class CommentRequest
{
    [Required] public string Comment { get; set; }

    public List<DocumentRequest> Sources { get; set; } 
}
