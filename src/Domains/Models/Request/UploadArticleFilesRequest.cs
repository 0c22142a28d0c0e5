/*
 * Three upload request shapes whose Formats are each checked against the Format enum: a batch of
 * form files with a list of formats, a single file with one format string, and a request that
 * gives a format and an extension but no file.
 */
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Infrastructure.Helpers;
using Microsoft.AspNetCore.Http;

namespace Com.Brimedor.Domains.Models.Request;

public class UploadArticleFilesRequest
{
    [EnumValuesValidation(typeof(Format))]
    public List<string>? Formats { get; set; }
    public List<IFormFile>? Files { get; set; }
}

public class UploadArticleFilesByPartRequest {

    [EnumValuesValidation(typeof(Format))]
    public string? Formats { get; set; }
    public IFormFile? File { get; set; }
}

public class ConcatFileRequest {

    [EnumValuesValidation(typeof(Format))]
    public string? Formats { get; set; }
    public string? Extension { get; set; }
}
