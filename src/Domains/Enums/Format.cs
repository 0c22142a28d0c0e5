/*
 * Lists content formats, numbered from 1 so that an unset zero value names none.
 */
namespace Com.Brimedor.Domains.Enums
{
    public enum Format
    {
        VIDEO = 1,
        ARTICLE = 2,
        PODCAST = 3,
        SOCIALNETWORK = 4,
        PHOTOS = 5,
        AUDIO = 6,
        DOCUMENT = 7,
    }
}
