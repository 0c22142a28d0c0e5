/*
 * Lists licensing regimes, with each member's EnumMember value giving its hyphenated text form.
 * For example, CC_BY_SA is written as CC-BY-SA by serializers that honor EnumMemberAttribute.
 */
using System.Runtime.Serialization;

namespace Com.Brimedor.Domains.Enums
{
    public enum Regime
    {
        [EnumMember(Value = "CC-ZERO")]
        CC_ZERO = 1,
        [EnumMember(Value = "CC-BY")]
        CC_BY = 2,
        [EnumMember(Value = "CC-BY-SA")]
        CC_BY_SA = 3,
        [EnumMember(Value = "CC-BY-NC")]
        CC_BY_NC = 4,
        [EnumMember(Value = "CC-BY-ND")]
        CC_BY_ND = 5,
        [EnumMember(Value = "CC-BY-NC-SA")]
        CC_BY_NC_SA = 6,
        [EnumMember(Value = "CC-BY-NC-ND")]
        CC_BY_NC_ND = 7
    }
}
