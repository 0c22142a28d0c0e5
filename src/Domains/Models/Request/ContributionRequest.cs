/*
 * Describes a contribution: resource, full name and email are Required, while links and documents
 * may be left null.
 */
using System.ComponentModel.DataAnnotations;
using Com.Brimedor.Infrastructure.Helpers;

namespace Com.Brimedor.Domains.Models.Request;

public class ContributionRequest
{
    [Required] public string Resource { get; set; }
    
    [Required] public string Fullname { get; set; }

    [Required] public string Email { get; set; }

    public List<string> Links { get; set; }

    public List<DocumentRequest> Documents { get; set; }
}
