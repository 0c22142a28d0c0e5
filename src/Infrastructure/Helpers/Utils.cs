/*
 * String and validation helpers. They build slugs from titles that may hold HTML, hash to base64
 * with SHA-256, strip tags and create URL-safe random tokens. They also check uploads against
 * their declared Format, either by the extension of a FormFileRequest or by the client-supplied
 * ContentType of an IFormFile.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Com.Brimedor.Domains.Models;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Infrastructure.Helpers;
using Com.Brimedor.Models.Response;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Entities;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Request;
using Com.Brimedor.Domains.Enums;
using Microsoft.AspNetCore.Authentication;
using Microsoft.EntityFrameworkCore;
using AutoWrapper.Wrappers;
using Microsoft.AspNetCore.Http;

namespace Com.Brimedor.Infrastructure.Helpers;

public static class Utils {
    /// <summary>
    /// Decomposes to form D so accents become separate combining marks, drops those marks, then
    /// recomposes: "é" gives "e" plus a mark, then "e". Letters with no decomposition, such as "ø",
    /// stay as they are.
    /// </summary>
    public static string RemoveDiacritics(this string stIn) {
        string stFormD = stIn.Normalize(NormalizationForm.FormD);
        var sb = new StringBuilder();

        foreach (char t in stFormD) {
            var uc = System.Globalization.CharUnicodeInfo.GetUnicodeCategory(t);
            if (uc != System.Globalization.UnicodeCategory.NonSpacingMark) {
                sb.Append(t);
            }
        }

        return sb.ToString().Normalize(NormalizationForm.FormC);
    }

    public static string Slugify(this string phrase) {
        // Tags are removed before special characters, which would strip '<' and '>' and leave
        // the tag names in the slug.
        var str = phrase.RemovePTags().RemoveDiacritics().ToLower().RemoveSpecialCharacters();
        // Example: "<p>Élan vital d'été</p>" becomes "Élan vital d'été", then "elan vital d'ete",
        // then "elan vital dete", and finally "elan-vital-dete".
        str = Regex.Replace(str, @"\s+", " ").Trim();
        // Cut to 45 characters and trimmed before spaces become hyphens, so a cut that lands on a
        // space leaves no trailing '-'.
        str = str[..Math.Min(str.Length, 45)].Trim();
        str = str.Replace(" ", "-");
        return str;
    }

    /// <summary>
    /// Equal inputs always give the same 44-character base64 string, which encodes 32 bytes.
    /// </summary>
    public static string Hash(this string input) {
        using var sha256 = System.Security.Cryptography.SHA256.Create();
        var hashBytes = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));
        return Convert.ToBase64String(hashBytes);
    }

    public static string RemovePTags(this string input) {
        // The lazy ".*?" removes each tag on its own; '.' does not match a newline, so a tag split
        // across lines stays.
        return Regex.Replace(input, "<.*?>", String.Empty);
    }

    public static string RemoveSpecialCharacters(this string input) {
        // The second alternative also drops an 's' right after a quote, so "it's" becomes "it"
        // once the quote is removed. IgnoreCase lets uppercase letters through.
        Regex r = new Regex("(?:[^a-z0-9 ]|(?<=['\"])s)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);
        return r.Replace(input, String.Empty);
    }

    /// <summary>
    /// Like RemovePTags, but it also turns both the U+00A0 character and the "&amp;nbsp;" entity
    /// into plain spaces.
    /// </summary>
    public static string StripHTML(this string input) {
        return Regex.Replace(input, "<.*?>", String.Empty).Replace("\u00a0", " ").Replace("&nbsp;", " ");
    }

    /// <summary>
    /// Base64 of n bytes has about 4n/3 characters, so the cut always finds enough of them: 32
    /// bytes give 44 characters, 43 without '=', and the first 32 are kept. Only A–Z, a–z, 0–9, '-'
    /// and '_' remain.
    /// </summary>
    public static string GenerateRandomToken(int length = 32) {
        var _rng = new RNGCryptoServiceProvider();
        var tokenBuffer = new byte[length];
        _rng.GetBytes(tokenBuffer);
        return Convert.ToBase64String(tokenBuffer)
            .Replace("+", "-")
            .Replace("/", "_")
            .Replace("=", "")
            .Substring(0, length);
    }

    /// <summary>
    /// Pairs by position, so order matters and the counts must match; two empty lists give true.
    /// </summary>
    public static bool IsValidFormatsAndFiles(List<string> formats, List<FormFileRequest> formFiles) {
        if (formats.Count() != formFiles.Count()) return false;

        for (var formatIndex = 0; formatIndex < formats.Count; formatIndex++) {
            var format = formats[formatIndex];
            if (format.ValidFormatString(formFiles[formatIndex].Extension) == false) return false;
        }

        return true;
    }

    /// <summary>
    /// Any Format value outside these four cases returns false.
    /// </summary>
    public static bool IsValidFormatFile(Format format, FormFileRequest file) {
        switch (format) {
            case Format.PHOTOS:
                return file.Extension!.ValidImageFormats();
            case Format.AUDIO:
                return file.Extension!.ValidAudioFormats();
            case Format.VIDEO:
                return file.Extension!.ValidVideoFormats();
            case Format.DOCUMENT:
                return file.Extension!.ValidDocumentFormats();
            default:
                return false;
        }
    }

    /// <summary>
    /// Checks the client-supplied ContentType, not the file's bytes. expectedFormat is matched
    /// case-insensitively, so "Image" with "image/png" is true and an unknown format like "doc" is
    /// false.
    /// </summary>
    public static bool IsValidFileType(IFormFile file, string expectedFormat) {
        var mimeType = file.ContentType.ToLower();

        switch (expectedFormat.ToLower()) {
            case "image":
                return mimeType.StartsWith("image/");
            case "audio":
                return mimeType.StartsWith("audio/");
            case "video":
                return mimeType.StartsWith("video/");
            case "pdf":
                return mimeType == "application/pdf";
            case "word":
                return mimeType == "application/msword" ||
                       mimeType == "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
            default:
                return false;
        }
    }

}
