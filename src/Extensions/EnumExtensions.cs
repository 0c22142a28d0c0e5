namespace Com.Brimedor.Extensions;

public static class EnumExtensions
{
    /// <summary>
    /// The member's name in words: USER_SIGN_UP reads "User sign up".
    /// </summary>
    public static string GetDisplayName(this Enum value)
    {
        var words = value.ToString().Replace('_', ' ').ToLowerInvariant();
        return char.ToUpperInvariant(words[0]) + words[1..];
    }
}
