/*
 * Shared settings for the whole application: the default page size, the sitemap file name, the
 * default language, the mail sender name and the delay between sends, folder names, and the event
 * names sent over the socket channel. Fields declared without readonly can be reassigned at
 * runtime, so any reader sees the current value.
 */
namespace Com.Brimedor.Infrastructure;

public static class Constants
{
    public static readonly int DEFAULT_PAGE_SIZE = 10;

    public static readonly string SITEMAP_FILENAME = "sitemap.xml";
    public static readonly string DEFAULT_LANGUAGE = "fr";
    public static string DEFAULT_NAMESENDER = "BRIMEDOR";
    public static double DEFAULT_SENDING_MAIL_DELAY = 2; //in seconds
    public static string DOCUMENT_FOLDER = "Documents";
    
    public static string STREAM_FOLDER = "Stream_";
    
    //socket codes
    public static string OnProjectSubmission = "OnCreateArticle";
    /// <summary>
    /// Some field names differ from the strings they send; OnArticleUpdate sends "OnUpdateArticle".
    /// Clients must match the string value, not the field name.
    /// </summary>
    public static string OnArticleUpdate = "OnUpdateArticle";
    public static string OnArticleStatusChange = "OnArticleStatusChange";
    public static string OnUserContribute = "OnUserContribute";
    public static string OnUserFinance = "OnArticleUserFinance";
    public static string OnNewComment = "OnNewComment";
    public static string OnNewAnnotation = "OnNewAnnotation";
    public static string OnAnnotationStatusChange = "OnAnnotationStatusChange";
    public static string OnUserReactOnComment = "OnCommentReact";
    public static string OnUserReactOnAnnotation = "OnAnnotationReact";
    public static string OnArticleOwnerSignal = "OnArticleOwnerSignal";
    public static string OnSignalStatusChange = "OnSignalStatusChange";
    public static string OnVoting = "OnVoting";
}
