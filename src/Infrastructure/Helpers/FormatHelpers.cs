using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Models.Request;

namespace Com.Brimedor.Infrastructure.Helpers;

/// <summary>
/// Which file extensions (with or without their dot, in any case) each Format takes.
/// </summary>
public static class FormatHelpers
{
    /// <summary>
    /// The format must be a Format name: Enum.TryParse alone would also take "7" or "VIDEO,AUDIO".
    /// </summary>
    public static bool ValidFormatString(this string format, string extension)
        => Enum.TryParse(format, out Format value) && value.ToString() == format && Utils.IsValidFormatFile(value, new FormFileRequest { Extension = extension ?? "" });

    public static bool ValidImageFormats(this string extension) => Is(extension, "png", "jpg", "jpeg", "gif", "webp");

    public static bool ValidAudioFormats(this string extension) => Is(extension, "mp3", "aac", "wav");

    public static bool ValidVideoFormats(this string extension) => Is(extension, "mp4", "avi", "mov", "webm");

    public static bool ValidDocumentFormats(this string extension) => Is(extension, "pdf", "doc", "docx", "txt");

    private static bool Is(string extension, params string[] extensions)
        => extensions.Contains(extension.TrimStart('.').ToLowerInvariant());
}
