/*
 * Carries one label string with no validation attributes.
 */
using Com.Brimedor.Infrastructure.Helpers;

namespace Com.Brimedor.Domains.Models.Request;

public class ResourceRequest
{
    public string Label { get; set; }
}
