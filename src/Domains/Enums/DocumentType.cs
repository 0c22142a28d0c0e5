/*
 * Lists the kinds of document, numbered from 1 so that the default value 0 matches no named kind.
 */
namespace Com.Brimedor.Domains.Enums
{
    public enum DocumentType
    {
        PROJECT = 1,
        ARTICLE = 2,
        COMMENTSOURCE = 3,
        ARTICLESOURCE = 4,
        CONTRIBUTION = 5,
        ANNOTATIONSOURCE = 6,
        BIBLIOGRAPH = 7,
        ARTICLESOURCEDRAFT = 8
    }
}
