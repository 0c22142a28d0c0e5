/*
 * Carries one flag; as a non-nullable bool it is false when omitted.
 */
namespace Com.Brimedor.Domains.Models.Request;

public class LikerRequest
{
    public bool IsLike { get; set; }
}
