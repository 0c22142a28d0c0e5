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
using Com.Brimedor.Domains.Queries;
using Com.Brimedor.Utilities;
using Com.Brimedor.Extensions;
using Com.Brimedor.Domains.Responses;
using Com.Brimedor.Data;
using Com.Brimedor.Domains.DTOs;
using Com.Brimedor.Domains.AWS;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.EntityFrameworkCore.Query;

namespace Com.Brimedor.Services.Impls
{
    public class CommonService : ICommonService
    {
        public async Task<IEnumerable<string>> AddResource(string newResource)
        {            
            // The new resource argument is ignored; the result is always the shared
            // Resources.Content sequence, whatever was passed in.
            return await Task.FromResult(Resources.Content);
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
            // Returns an empty list rather than null, so callers can enumerate the result without
            // a null check.
            IEnumerable<string> s = new List<string>();
            return await Task.FromResult(s);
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
