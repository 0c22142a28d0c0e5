/*
 * Declares shared helpers: finding a stored document by id, listing and adding resource strings,
 * and uploading a file.
 */
using Com.Brimedor.Domains.DTOs;

namespace Com.Brimedor.Services.Interfaces;

public interface ICommonService
{
    public Task<FileDto?> GetDocumentPath(long documentId);

    public Task<IEnumerable<string>> GetResources();
    public Task<IEnumerable<string>> AddResource(string newResource);

    public Task<FileDtoOut> UploadFileAsync(UploadRequest request);
}
