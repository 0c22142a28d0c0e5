/*
 * Static file helpers for uploads and media. They write base64 or form uploads to disk, split data
 * URIs into FileBase64, read JSON files, download URLs and map extensions to MIME types. They also
 * drive ffmpeg through FFMpegCore to join video chunks and package media as HLS, using the global
 * options that FFmpegConfigurator sets. The Upload overloads first create the target folder and
 * then create or overwrite the single named file.
 */
using Com.Brimedor.Domains.Models;
using Microsoft.AspNetCore.Http;
using System.Security.Cryptography.X509Certificates;
using NCrontab;
using Com.Brimedor.Domains.Models.Request;
using Newtonsoft.Json;
using FFMpegCore.Enums;
using FFMpegCore;
using FFMpegCore.Arguments;


namespace Com.Brimedor.Infrastructure.Helpers;

public static class FileManager {
    #region Base64

    /// <summary>
    /// Null or empty gives false. Otherwise only the character set and up to three trailing '=' are
    /// checked, so "abcd" and "abc" both match. A "data:...;base64," prefix does not match, because
    /// ':', ';' and ',' are outside the set.
    /// </summary>
    public static bool IsValidBase64(string file) {
        if (string.IsNullOrEmpty(file)) return false;
        return System.Text.RegularExpressions.Regex.IsMatch(file, @"^[a-zA-Z0-9\+/]*={0,3}$");
    }

    /// <summary>
    /// Expects bare base64 with no data-URI prefix, which Serialize strips;
    /// Convert.FromBase64String throws FormatException on other input before any file is written.
    /// </summary>
    public static async Task Upload(string file, string uploadsFolder, string uniqueFileName) {
        if (Directory.Exists(uploadsFolder) == false)
            Directory.CreateDirectory(uploadsFolder);

        string filePath = Path.Combine(uploadsFolder, uniqueFileName);
        byte[] bytes = Convert.FromBase64String(file);
        await File.WriteAllBytesAsync(filePath, bytes);
        if (!File.Exists(filePath)) throw new Exception("Fail to create");
    }

    public static async Task Upload(IFormFile file, string uploadsFolder, string uniqueFileName) {
        if (Directory.Exists(uploadsFolder) == false)
            Directory.CreateDirectory(uploadsFolder);
        string filePath = Path.Combine(uploadsFolder, uniqueFileName);

        // FileMode.Create truncates an existing file of the same name; await using disposes the
        // stream after the copy finishes.
        await using var fileStream = new FileStream(filePath, FileMode.Create);
        await file.CopyToAsync(fileStream);
        if (!File.Exists(filePath)) throw new Exception("Fail to create");
    }

    /// <summary>
    /// Throws for a missing path instead of ignoring it, so callers that delete optional files must
    /// check first or catch.
    /// </summary>
    public static void Delete(string path) {
        if (File.Exists(path)) File.Delete(path);
        else throw new Exception("File doesn't exist");
    }

    #endregion

    /// <summary>
    /// Returns only the bare base64 part of a data URI; for an empty string the result is null,
    /// because Serialize then returns an empty FileBase64.
    /// </summary>
    public static string GetBase64Uri(string imgFile) {
        return imgFile.Serialize().Base64!;
    }

    /// <summary>
    /// Example "data:image/png;base64,AAAA": the part before the first ';', split on '/', gives
    /// Extension "png", the part after the first ',' becomes Base64, and MimeType is
    /// GetContentType(".png") = "image/png". Input with no '/' before the ';' or with no ',' throws
    /// IndexOutOfRangeException. A subtype such as "svg+xml" becomes the extension as it is and
    /// maps to application/octet-stream.
    /// </summary>
    public static FileBase64 Serialize(this string base64) {
        if (!string.IsNullOrEmpty(base64)) {
            var extension = base64.Split(';')[0].Split('/')[1]!;
            base64 = base64.Split(',')[1];

            var result = new FileBase64() {
                Extension = extension,
                MimeType = ("." + extension).GetContentType(),
                Base64 = base64
            };

            return result;
        }

        return new FileBase64();
    }

    /// <summary>
    /// Reads the whole file and then deserializes it with System.Text.Json; a JSON literal null
    /// throws InvalidOperationException.
    /// </summary>
    public static T ParseJson<T>(this string filePath) {
        StreamReader reader = File.OpenText(filePath);
        var json = reader.ReadToEnd();
        reader.Close();
        return System.Text.Json.JsonSerializer.Deserialize<T>(json) ?? throw new InvalidOperationException();
    }

    #region Generic

    /// <summary>
    /// Buffers the whole response in memory and then writes it to outputPath/filename. A
    /// non-success status makes GetByteArrayAsync throw HttpRequestException, and nothing is
    /// written.
    /// </summary>
    public static async Task ConvertUrlFileTByteAsync(this string url, string outputPath, string filename) {
        using var client = new HttpClient();
        if (!Directory.Exists(outputPath))
            Directory.CreateDirectory(outputPath);
        var position = await client.GetByteArrayAsync(url);
        await File.WriteAllBytesAsync(outputPath + "/" + filename, position);
    }

    /// <summary>
    /// For the listed types this returns the MIME type, e.g. "image/png" for ".png". Everything
    /// else, including names with no extension, gets "application/octet-stream".
    /// </summary>
    public static string GetContentType(this string filePath) {
        // GetExtension takes the text from the last dot on, so "clip.MP4" gives ".mp4" and
        // video/mp4, while "a.tar.gz" gives ".gz".
        var ext = System.IO.Path.GetExtension(filePath).ToLowerInvariant();
        switch (ext) {
            case ".png":
                return "image/png";
            case ".jpg":
            case ".jpeg":
                return "image/jpeg";
            case ".gif":
                return "image/gif";
            case ".mp4":
                return "video/mp4";
            case ".mp3":
                return "audio/mpeg";
            default:
                return "application/octet-stream";
        }
    }

    /// <summary>
    /// Writes the parts one after another, in their order, into uploadsFolder/uniqueFileName,
    /// replacing any existing file.
    /// </summary>
    public static async Task Upload(IEnumerable<IFormFile> fileParts, string uploadsFolder, string uniqueFileName) {
        if (Directory.Exists(uploadsFolder) == false)
            Directory.CreateDirectory(uploadsFolder);
        string filePath = Path.Combine(uploadsFolder, uniqueFileName);

        // Parts are copied one after another on a single stream, so callers must pass them already
        // sorted.
        await using var fileStream = new FileStream(filePath, FileMode.Create);
        foreach (var part in fileParts)
            await part.CopyToAsync(fileStream);
    }

    #endregion

    #region Video

    /// <summary>
    /// Chunk files must be named like "x_3.chunk". The number after the first '_' sets the order,
    /// and a name without it throws while sorting. The chunks are consecutive slices of one file:
    /// ffmpeg's concat protocol reads their bytes in that order, and the result is written to
    /// outputPath as mp4.
    /// </summary>
    public static async Task AssembleVideoAsync(string tempDir, string outputPath) {
        // int.Parse sorts numerically, so "v_10" comes after "v_2", which a string sort would
        // reverse. A name such as "a_b_3" takes "b" and throws FormatException.
        var allChunks = Directory.GetFiles(tempDir, "*.chunk").OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f).Split('_')[1]));

        // Re-encodes with libx264 and AAC instead of copying streams, so the output is a new mp4
        // whatever codecs the chunks use.
        await FFMpegArguments
         .FromConcatProtocolInput(allChunks)
         .OutputToFile(outputPath, overwrite: true, options => options
             .WithVideoCodec(VideoCodec.LibX264)
             .ForceFormat("mp4")  
             .WithAudioCodec(AudioCodec.Aac))
         .ProcessAsynchronously();
    }


    /// <summary>
    /// Writes an HLS VOD package into a new folder outputDir/&lt;base name with spaces turned to
    /// '_'&gt;_&lt;guid&gt;, so repeated conversions never collide. The package holds playlist
    /// indexName and 4-second segments numbered from 0. On success it also re-encodes a full copy
    /// in the temp folder and moves it into that folder under the input's own file name, so
    /// "talk.wav" yields temp "talk.wav.mp3", saved as hlsDir/talk.wav. Returns the playlist path
    /// whether or not ffmpeg succeeded.
    /// </summary>
    public static async Task<string> ConvertToHls(string inputPath, string outputDir, string indexName) {
        var baseName = Path.GetFileNameWithoutExtension(inputPath);
        var safeBaseName = baseName.Replace(" ", "_") + "_" + Guid.NewGuid();
        var hlsDir = Path.Combine(outputDir, safeBaseName);
        Directory.CreateDirectory(hlsDir);

        var playlistName = Path.Combine(hlsDir, indexName);

        // Decided by extension alone; any extension not in IsVideo's list, including unknown ones,
        // takes the audio-only path.
        var isVideo = FileManager.IsVideo(inputPath);

        var job = FFMpegArguments
           .FromFileInput(inputPath)
           .OutputToFile(playlistName, overwrite: true, options => options

               .WithCustomArgument("-c:v libx264 -c:a aac -b:a 128k -start_number 0 -hls_time 4 -hls_list_size 0 -hls_playlist_type vod -map 0:v -map 0:a? -ignore_unknown -fflags +genpts -avoid_negative_ts make_zero")

               .ForceFormat("hls")
              );

        // The video job has only been built, not run, so replacing it costs nothing; the audio job
        // drops the video codec and the stream maps.
        if (!isVideo)
            job = FFMpegArguments
           .FromFileInput(inputPath)
           .OutputToFile(playlistName, overwrite: true, options => options
                .WithCustomArgument("-c:a aac -b:a 128k -start_number 0 -hls_time 4 -hls_list_size 0 -hls_playlist_type vod -ignore_unknown -fflags +genpts")
               .ForceFormat("hls")
              );

        var result = (await job.ProcessAsynchronously()).Success;

        if (result) {
            var name = Path.GetFileName(inputPath);
            
            var compressedPath = Path.Combine(Path.GetTempPath(), $"{name}.{(isVideo ? "mp4" : "mp3")}");
            var extraFile = FFMpegArguments.FromFileInput(inputPath);

            // A quality scale of 1 is ffmpeg's best setting; the audio branch instead uses
            // FFMpegCore's AudioQuality.Good bitrate.
            if(isVideo ) await extraFile.OutputToFile(compressedPath, true, options => {
                options.WithVideoQualityScale(1);                
            }).ProcessAsynchronously();
            else  await extraFile.OutputToFile(compressedPath, true, options => {
                options.WithAudioBitrate(AudioQuality.Good);                
            }).ProcessAsynchronously();

            var extraFileInfo = new FileInfo(compressedPath);

            // Moved only if ffmpeg produced the file; overwrite replaces a file of the same name
            // already in hlsDir.
            if(extraFileInfo.Exists) {
                var newPath = Path.Combine(hlsDir, name);
                extraFileInfo.MoveTo(newPath, overwrite: true);
            }
        }

        return playlistName;
    }

    /// <summary>
    /// Case-insensitive extension check; a name with no extension gives "" and therefore false.
    /// </summary>
    public static bool IsVideo(string filePath) {
        string[] videoExtensions = { ".mp4", ".avi", ".mov", ".webm" };
        var ext = Path.GetExtension(filePath).ToLowerInvariant();
        return videoExtensions.Contains(ext);
    }

    /// <summary>
    /// Same rule as IsVideo with the audio list, so ".m4a" or ".ogg" return false.
    /// </summary>
    public static bool IsAudio(string filePath) {
        string[] audioExtensions = { ".mp3", ".aac", ".wav" };
        var ext = Path.GetExtension(filePath).ToLowerInvariant();
        return audioExtensions.Contains(ext);
    }

    #endregion
}
