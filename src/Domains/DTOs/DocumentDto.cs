using System.ComponentModel.DataAnnotations;

namespace Com.Brimedor.Domains.DTOs;

public record DocumentDto
{
  public long Id { get; init; }
  public string Name { get; init; }
  public string Path { get; init; }
  public string SourceUrl { get; init; }
  public string Type { get; init; }
}

/// <summary>
/// A stored document's file, to send back, or the address of a document recorded by URL only.
/// </summary>
public record FileDto
{
  public string Name { get; init; }
  public string Path { get; init; }
  public string SourceUrl { get; init; }
}

/// <summary>
/// The document recorded for an uploaded file.
/// </summary>
public record FileDtoOut
{
  public long Id { get; init; }
  public string Name { get; init; }
  public string Path { get; init; }
}

public class UploadRequest
{
  [Required]
  public IFormFile File { get; set; }
}
