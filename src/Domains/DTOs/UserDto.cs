namespace Com.Brimedor.Domains.Dtos;

/// <summary>
/// A user as others see them.
/// </summary>
public record UserLightDto
{
  public string UserId { get; init; }
  public string Firstname { get; init; }
  public string Lastname { get; init; }
  public string Title { get; init; }
  public string Biography { get; init; }
  public string Bibliography { get; init; }
  public string TrainingSchool { get; init; }
  public string Organisation { get; init; }
  public string PhoneNumber { get; init; }
  public string Email { get; init; }
  public string City { get; init; }
  public string Country { get; init; }
  public string Department { get; init; }
  public string Avatar { get; init; }
  public string Role { get; init; }
}

public record UserDto : UserLightDto;

/// <summary>
/// The signed-in user's own view, with the token that signs their calls.
/// </summary>
public record UserConnected : UserDto
{
  public int Step { get; init; }
  public string Token { get; set; }
}
