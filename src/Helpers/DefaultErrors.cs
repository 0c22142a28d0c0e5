/*
 * French error messages kept as constants, so the services throw with the same wording.
 */
namespace Com.Brimedor.Helpers;

/// <summary>
/// Error messages shared by the article services.
/// </summary>
public static class DefaultErrors
{
    public const string ARTICLE_NOT_FOUND = "L'article est introuvable";
    public const string ARTICLE_STATUS_ARE_NOT_DRAFT = "Seul un article en attente peut être noté";
    public const string ARTICLE_IS_OVER = "Le délai de 7 jours pour noter cet article est dépassé";
    public const string OPERATION_IS_FORBIDDEN = "Cette opération ne vous est pas permise";
}
