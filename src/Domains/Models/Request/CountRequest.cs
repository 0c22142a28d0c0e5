/*
 * Holds one role name, tied to the Role enum through EnumValuesValidation.
 */
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Infrastructure.Helpers;
using Com.Brimedor.Models.Request;

namespace Com.Brimedor.Domains.Models.Request;  
public class CountRequest 
{  
    [EnumValuesValidation(typeof(Role))]
    public string Role { get; set; } 
}
