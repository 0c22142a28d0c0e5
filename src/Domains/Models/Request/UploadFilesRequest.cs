/*
 * Batch upload of FormFileRequest items; Utils.IsValidFormatsAndFiles pairs Formats with Files by
 * index and needs both counts equal.
 */
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Infrastructure.Helpers;

namespace Com.Brimedor.Domains.Models.Request;

public class UploadFilesRequest
{
    [EnumValuesValidation(typeof(Format))]
    public List<string>? Formats { get; set; }
    public List<FormFileRequest>? Files { get; set; }
}
