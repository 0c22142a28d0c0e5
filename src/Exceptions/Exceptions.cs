/*
 * Exception types that carry their HTTP status, so the response wrapper answers each with that
 * code and its message.
 */
using AutoWrapper.Wrappers;

namespace Com.Brimedor.Exceptions
{
    public class NotFoundException(string message) : ApiException(message, StatusCodes.Status404NotFound);

    public class BadRequestException(string message) : ApiException(message, StatusCodes.Status400BadRequest);

    public class ForbiddenException(string message) : ApiException(message, StatusCodes.Status403Forbidden);

    /// <summary>
    /// Answers with 404, the same as NotFoundException.
    /// </summary>
    public class UserNotFoundException(string message) : ApiException(message, StatusCodes.Status404NotFound);

    public class VoteProjectForbiddenException(string message) : ApiException(message, StatusCodes.Status403Forbidden);
}

namespace Com.Brimedor.Models.Exceptions
{
    /// <summary>
    /// Despite its general name, this answers with 401.
    /// </summary>
    public class AppException(string message) : ApiException(message, StatusCodes.Status401Unauthorized);
}

namespace Com.Brimedor.Services.Exceptions
{
    public enum ErrorCode
    {
        REQUEST_INVALID = 1
    }

    /// <summary>
    /// The message is the code's member name, e.g. REQUEST_INVALID, sent with 400.
    /// </summary>
    public class BusinessException(ErrorCode errorCode) : ApiException(errorCode.ToString(), StatusCodes.Status400BadRequest)
    {
        public ErrorCode ErrorCode { get; } = errorCode;
    }
}
