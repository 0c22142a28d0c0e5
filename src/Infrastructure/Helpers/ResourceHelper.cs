/*
 * Loads translation dictionaries from global_content_<language>.json and looks strings up in them.
 * Open always reads the "fr" file under Infrastructure/Translations. GetTranslation reads under
 * Api/Infrastructure/Translations, using the given code or "fr". Both paths are relative to the
 * process working directory.
 */
using System.Text.Json;
using Com.Brimedor.Domains.Enums;


namespace Com.Brimedor.Infrastructure.Helpers;

public static class ResourceHelper {
    public static Dictionary<string, string> Open() {
        var myLanguage = Language.FR.ToString().ToLower();
        var path = Path.Combine("Infrastructure", "Translations", $"global_content_{myLanguage}.json");

        StreamReader reader = File.OpenText(path);
        var json = reader.ReadToEnd();
        reader.Close();
        var resource = JsonSerializer.Deserialize<Dictionary<string, string>>(json) ?? throw new InvalidOperationException();
        return resource;
    }

    public static Dictionary<string, string> GetTranslation(string? language = null) {
        // language is used as given, so "EN" and "en" name different files on a case-sensitive
        // file system.
        var path = Path.Combine("Api/Infrastructure", "Translations", $"global_content_{language ?? Language.FR.ToString().ToLower()}.json");
        StreamReader reader = File.OpenText(path);
        var json = reader.ReadToEnd();
        reader.Close();
        var resource = JsonSerializer.Deserialize<Dictionary<string, string>>(json) ?? throw new InvalidOperationException();
        return resource;
    }

    /// <summary>
    /// An unknown key returns the input itself instead of throwing; lookups use the dictionary's
    /// default comparer, which is exact and case-sensitive.
    /// </summary>
    public static string Translate(this string content, Dictionary<string, string> resource) {
        return resource.Keys.Contains(content) ? resource[content] : content;
    }
}
