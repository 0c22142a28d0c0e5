/*
 * Records whether a source is a URL or a file, numbered from 1.
 */
namespace Com.Brimedor.Domains.Enums
{
    public enum SourceType
    {
        URL = 1,
        FILE = 2
    }
}
