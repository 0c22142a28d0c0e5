/*
 * Carries profile fields, an avatar image as Base64, a role name tied to the Role enum, a password
 * and bibliography source documents. No field is Required, so any of them may arrive null, and DDN
 * is a plain string with no format enforced here.
 */
using System.ComponentModel.DataAnnotations;
using Com.Brimedor.Infrastructure.Helpers;

namespace Com.Brimedor.Domains.Models.Request;

public class UpdateUserRequest
{
    public string Firstname { get; set; }
    
    public string Lastname { get; set; }
    
    public string Title { get; set; }

    public string Biography { get; set; }
    
    public string Bibliography { get; set; }
    
    public string TrainingSchool { get; set; }
    
    public string Organisation { get; set; }
    
    public string DDN { get; set; }
    
    public string PhoneNumber { get; set; }

    public string Email { get; set; }
    
    public string City { get; set; }
    
    public string Country { get; set; }
    
    public string Department { get; set; }
    
    public string AvatarBase64 { get; set; }
    
    [EnumValuesValidation(typeof(Domains.Enums.Role))]
    public string Role { get; set; }
    
    public string Password { get; set; }
    
    public List<DocumentRequest> BibliographySources { get; set; }
}
