/*
 * Inherits every field from ArticleRequest and declares no members of its own.
 */
namespace Com.Brimedor.Domains.Models.Request;

public class CreateArticleRequest: ArticleRequest
{
    
}
