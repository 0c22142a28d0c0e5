/*
 * Keeps the list of resource labels and the uploaded documents in the database context.
 * AddResource inserts a label and answers with the whole list from GetResources, so a caller gets
 * the fresh state in one call. UploadFileAsync writes the file to disk first and then stores its
 * document row. GetDocumentPath later hands back that row's relative Path.
 */
using System;
using System.ComponentModel.DataAnnotations;

using MimeKit;
using Stripe;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Hosting;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Builder;

using Com.Brimedor.Models;
using Com.Brimedor.Services.Interfaces;
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Models;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Domains.DTOs;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.EntityFrameworkCore.Query;
using Com.Brimedor.Entities;
using Com.Brimedor.Infrastructure;
using Com.Brimedor.Infrastructure.Helpers;

namespace Com.Brimedor.Services.Impls
{
    public class CommonService : ICommonService
    {
        private readonly BrimedorContext _context;

        public CommonService(BrimedorContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Each call inserts a new row, even when a label with the same text already exists. The
        /// returned list is read after the save, so it includes the new label.
        /// </summary>
        public async Task<IEnumerable<string>> AddResource(string newResource)
        {            
            await _context.Resources.AddAsync(new Resource { Label = newResource, CreatedAt = DateTime.UtcNow });
            await _context.SaveChangesAsync();
            return await GetResources();
        }

        /// <summary>
        /// Null when no document has this id.
        /// </summary>
        public async Task<FileDto> GetDocumentPath(long documentId)
        {
            return await _context.Documents.Where(d => d.Id == documentId).Select(d => new FileDto { Name = d.Name, Path = d.Path, SourceUrl = d.SourceUrl }).SingleOrDefaultAsync();
        }

        public async Task<IEnumerable<string>> GetResources()
        {
            // Ordering by Id gives the list the same order from call to call.
            return await _context.Resources.OrderBy(r => r.Id).Select(r => r.Label).ToListAsync();
        }

        /// <summary>
        /// The file is stored under a unique name in Constants.DOCUMENT_FOLDER, kept by its own name.
        /// </summary>
        public async Task<FileDtoOut> UploadFileAsync(UploadRequest request)
        {
            var folder = Path.Combine(Directory.GetCurrentDirectory(), Constants.DOCUMENT_FOLDER);
            // Only the extension of the sent name is kept, so two uploads both called report.pdf
            // land at distinct paths such as <guid>.pdf.
            var uniqueFileName = Guid.NewGuid() + Path.GetExtension(request.File.FileName);
            await FileManager.Upload(request.File, folder, uniqueFileName);

            // Path is relative to the working directory, matching the folder the file was written
            // to above.
            var document = new Document { Name = request.File.FileName, Path = Path.Combine(Constants.DOCUMENT_FOLDER, uniqueFileName), CreatedAt = DateTime.UtcNow };
            await _context.Documents.AddAsync(document);
            await _context.SaveChangesAsync();
            // document.Id is read after SaveChangesAsync, which fills in the key the database
            // generated.
            FileDtoOut file = new FileDtoOut { Id = document.Id, Name = document.Name, Path = document.Path };
            return file;
        }
    }
}
