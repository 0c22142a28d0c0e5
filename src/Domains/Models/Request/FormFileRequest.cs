using Microsoft.AspNetCore.Http;

namespace Com.Brimedor.Domains.Models.Request;

/// <summary>
/// Multipart upload binding. The property name must match the form field name used by clients.
/// </summary>
public class FormFileRequest
{
    public List<IFormFile> MorceauxFiles { get; set; }

    /// <summary>
    /// The file's extension, without its dot.
    /// </summary>
    public string? Extension { get; set; }
}
