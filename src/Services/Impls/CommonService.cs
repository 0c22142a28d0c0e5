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

namespace Com.Brimedor.Services.Impls
{
    public class CommonService : ICommonService
    {
        private readonly BrimedorContext _context;

        public CommonService(BrimedorContext context)
        {
            _context = context;
        }

        public async Task<IEnumerable<string>> AddResource(string newResource)
        {            
            await _context.Resources.AddAsync(new Resource { Label = newResource, CreatedAt = DateTime.UtcNow });
            await _context.SaveChangesAsync();
            return await GetResources();
        }

        /// <summary>
        /// Always yields a new, empty FileDto; the document id is not looked up here.
        /// </summary>
        public async Task<FileDto> GetDocumentPath(long documentId)
        {
            return await Task.FromResult(new FileDto());
        }

        public async Task<IEnumerable<string>> GetResources()
        {
            return await _context.Resources.OrderBy(r => r.Id).Select(r => r.Label).ToListAsync();
        }

        /// <summary>
        /// Always yields a new FileDtoOut; nothing from the upload request is read or stored.
        /// </summary>
        public async Task<FileDtoOut> UploadFileAsync(UploadRequest request)
        {
            FileDtoOut file = await Task.FromResult( new FileDtoOut());
            return file;
        }
    }
}
