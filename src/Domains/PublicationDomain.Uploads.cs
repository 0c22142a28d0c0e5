using System.Text.RegularExpressions;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Exceptions;
using Com.Brimedor.Infrastructure;
using Com.Brimedor.Infrastructure.Helpers;
using Com.Brimedor.Models;
using Microsoft.EntityFrameworkCore;

namespace Com.Brimedor.Domains;

/// <summary>
/// File uploads of an article. Paths are relative to the working directory, where Program serves
/// Constants.DOCUMENT_FOLDER under PublicUrl; parts wait in Constants.STREAM_FOLDER plus the
/// article id until they are joined.
/// </summary>
public partial class PublicationDomain
{
    private const string HLS_INDEX = "index.m3u8";

    /// <summary>
    /// Formats and files are paired by index. Each file is stored and recorded as a document of the
    /// article; a video or an audio file also becomes the article's HLS VideoUrl or AudioUrl.
    /// </summary>
    public async Task UploadFiles(UserIdentity user, long id, UploadFilesRequest request)
    {
        var article = await _context.Articles.FirstOrDefaultAsync(a => a.Id == id)
            ?? throw new NotFoundException("L'article est introuvable");
        var formats = request.Formats ?? new List<string>();
        var files = request.Files ?? new List<FormFileRequest>();
        if (!Infrastructure.Helpers.Utils.IsValidFormatsAndFiles(formats, files))
            throw new BadRequestException("Les formats ne correspondent pas aux fichiers");

        var folder = Path.Combine(Constants.DOCUMENT_FOLDER, id.ToString());
        for (var index = 0; index < files.Count; index++)
        {
            var name = $"{Guid.NewGuid():N}.{files[index].Extension.TrimStart('.')}";
            await FileManager.Upload(files[index].MorceauxFiles, folder, name);
            var path = Path.Combine(folder, name);

            _context.Documents.Add(new Document
            {
                Name = files[index].MorceauxFiles.First().FileName,
                Path = path,
                UserId = user.UserId,
                ArticleId = id,
                Type = DocumentType.ARTICLE,
                CreatedAt = DateTime.UtcNow
            });
            await PublishMediaAsHls(article, Enum.Parse<Format>(formats[index]), path);
        }

        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Stores one part, named like "name_3.chunk" (the number sets its place), in the article's
    /// stream folder.
    /// </summary>
    public async Task UploadOnebyOneFiles(UserIdentity user, long id, UploadArticleFilesByPartRequest request)
    {
        if (!await _context.Articles.AnyAsync(a => a.Id == id))
            throw new NotFoundException("L'article est introuvable");
        var name = Path.GetFileName(request.File?.FileName ?? "");
        if (!Regex.IsMatch(name, @"^[^_|""]+_\d+\.chunk$"))
            throw new BadRequestException("Une partie se nomme nom_N.chunk");

        await FileManager.Upload(request.File, StreamFolderOf(id), name);
    }

    /// <summary>
    /// Joins the stored parts in order into a file of the given extension, publishes it as the
    /// article's HLS VideoUrl or AudioUrl and drops the parts.
    /// </summary>
    public async Task ConcatFile(UserIdentity user, long id, ConcatFileRequest request)
    {
        var article = await _context.Articles.FirstOrDefaultAsync(a => a.Id == id)
            ?? throw new NotFoundException("L'article est introuvable");
        if (request.Formats is not (nameof(Format.VIDEO) or nameof(Format.AUDIO)) || !request.Formats.ValidFormatString(request.Extension))
            throw new BadRequestException("Le format ne correspond pas à l'extension");
        var folder = StreamFolderOf(id);
        if (!Directory.Exists(folder))
            throw new BadRequestException("Aucune partie reçue pour cet article");

        var path = Path.Combine(folder, $"{Guid.NewGuid():N}.{request.Extension.TrimStart('.')}");
        await FileManager.AssembleVideoAsync(folder, path);
        await PublishMediaAsHls(article, Enum.Parse<Format>(request.Formats), path);
        Directory.Delete(folder, true);

        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// The article's parts folder, as an absolute path.
    /// </summary>
    private static string StreamFolderOf(long id) => Path.GetFullPath(Constants.STREAM_FOLDER + id);

    private async Task PublishMediaAsHls(Article article, Format format, string path)
    {
        if (format != Format.VIDEO && format != Format.AUDIO) return;

        var playlist = await FileManager.ConvertToHls(path, Path.Combine(Constants.DOCUMENT_FOLDER, article.Id.ToString()), HLS_INDEX);
        var url = $"{_settings.PublicUrl}/{playlist}";
        if (format == Format.VIDEO) article.VideoUrl = url;
        else article.AudioUrl = url;
    }
}
