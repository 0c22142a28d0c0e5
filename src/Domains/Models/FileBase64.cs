/*
 * Holds a data URI split into its MIME type, extension and bare base64 text.
 */
namespace Com.Brimedor.Domains.Models;

public class FileBase64 {
    public string? MimeType { get; set; }
    public string? Extension { get; set; }
    public string? Base64 { get; set; }
}
