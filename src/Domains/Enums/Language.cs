/*
 * The languages a value can take, numbered from 1, so 0 is no member.
 */
namespace Com.Brimedor.Domains.Enums
{
    public enum Language
    {
        FR = 1,
        EN = 2
    }
}
