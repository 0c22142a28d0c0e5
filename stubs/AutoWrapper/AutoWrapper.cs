// Stand-in for AutoWrapper.Core (not served by the package registry): the two attributes, the
// exception type and the middleware that wraps each JSON response and each error into the shape
// of a map class whose properties carry AutoWrapperPropertyMap.
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using AutoWrapper.Filters;
using AutoWrapper.Wrappers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AutoWrapper
{
    /// <summary>Names the wrapper field (Result, IsError, Message, StatusCode, ResponseException,
    /// ExceptionMessage, Details) that the property stands for.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoWrapperPropertyMapAttribute(string name) : Attribute
    {
        public string Name { get; } = name;
    }

    public static class AutoWrapperExtensions
    {
        public static IApplicationBuilder UseApiResponseAndExceptionWrapper<TMap>(this IApplicationBuilder app)
        {
            var names = typeof(TMap).GetProperties()
                .Where(p => p.GetCustomAttribute<AutoWrapperPropertyMapAttribute>() != null)
                .ToDictionary(p => p.GetCustomAttribute<AutoWrapperPropertyMapAttribute>()!.Name,
                    p => JsonNamingPolicy.CamelCase.ConvertName(p.Name));
            return app.Use(async (context, next) =>
            {
                if (context.GetEndpoint()?.Metadata.GetMetadata<AutoWrapIgnoreAttribute>() != null
                    || context.WebSockets.IsWebSocketRequest)
                {
                    await next();
                    return;
                }
                var original = context.Response.Body;
                using var buffer = new MemoryStream();
                context.Response.Body = buffer;
                JsonObject wrapped;
                try
                {
                    await next();
                    if (context.GetEndpoint()?.Metadata.GetMetadata<AutoWrapIgnoreAttribute>() != null)
                    {
                        context.Response.Body = original;
                        buffer.Position = 0;
                        await buffer.CopyToAsync(original);
                        return;
                    }
                    var text = Encoding.UTF8.GetString(buffer.ToArray());
                    var type = context.Response.ContentType ?? "";
                    if (text.Length > 0 && !type.Contains("json"))
                    {
                        context.Response.Body = original;
                        buffer.Position = 0;
                        await buffer.CopyToAsync(original);
                        return;
                    }
                    var body = text.Length > 0 ? JsonNode.Parse(text) : null;
                    var code = context.Response.StatusCode;
                    wrapped = code >= 400
                        ? Error(names, code, ReasonOf(code), body)
                        : Result(names, code, body);
                }
                catch (Exception exception)
                {
                    var code = exception switch
                    {
                        ApiException api => api.StatusCode,
                        BadHttpRequestException bad => bad.StatusCode,
                        _ => StatusCodes.Status500InternalServerError
                    };
                    // Any exception's own message is sent here, unlike AutoWrapper, which outside
                    // debug mode answers an unhandled non-ApiException with a fixed 500 message.
                    wrapped = Error(names, code, exception.Message, null);
                    context.Response.StatusCode = code;
                }
                context.Response.Body = original;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength = null;
                await context.Response.WriteAsync(wrapped.ToJsonString());
            });
        }

        private static string ReasonOf(int code) => code switch
        {
            401 => "Unauthorized",
            403 => "Forbidden",
            404 => "Not found",
            _ => "Request failed"
        };

        private static JsonObject Result(Dictionary<string, string> names, int code, JsonNode body) => new()
        {
            [names.GetValueOrDefault("StatusCode", "statusCode")] = code,
            [names.GetValueOrDefault("Message", "message")] = "Request successful.",
            [names.GetValueOrDefault("IsError", "isError")] = false,
            [names.GetValueOrDefault("Result", "result")] = body
        };

        private static JsonObject Error(Dictionary<string, string> names, int code, string message, JsonNode details) => new()
        {
            [names.GetValueOrDefault("StatusCode", "statusCode")] = code,
            [names.GetValueOrDefault("IsError", "isError")] = true,
            [names.GetValueOrDefault("ResponseException", "responseException")] = new JsonObject
            {
                [names.GetValueOrDefault("ExceptionMessage", "exceptionMessage")] = message,
                [names.GetValueOrDefault("Details", "details")] = details
            }
        };
    }
}

namespace AutoWrapper.Filters
{
    /// <summary>Leaves the responses of the marked controller or action unwrapped.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class AutoWrapIgnoreAttribute : Attribute
    {
    }
}

namespace AutoWrapper.Wrappers
{
    /// <summary>An error that the wrapper answers with its own status code.</summary>
    public class ApiException(string message, int statusCode = StatusCodes.Status400BadRequest) : Exception(message)
    {
        public int StatusCode { get; } = statusCode;
    }
}
