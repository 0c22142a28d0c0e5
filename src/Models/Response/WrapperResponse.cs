/*
 * Maps AutoWrapper's standard response fields onto custom property names. Each
 * AutoWrapperPropertyMap attribute names an AutoWrapper field, so Result appears as Data and
 * IsError as HasError.
 */
using AutoWrapper;

namespace Com.Brimedor.Models.Response;
public class WrapperResponse {
    [AutoWrapperPropertyMap("Result")]
    public object? Data { get; set; }
    [AutoWrapperPropertyMap("IsError")]
    public object? HasError { get; set; }
    [AutoWrapperPropertyMap("Message")]
    public object? Info { get; set; }
    [AutoWrapperPropertyMap("StatusCode")]
    public object? StatusCode { get; set; }
    [AutoWrapperPropertyMap("ResponseException")]
    public object? Error { get; set; }
    [AutoWrapperPropertyMap("ExceptionMessage")]
    public string? Detail { get; set; }
    [AutoWrapperPropertyMap("Details")]
    public string? StackTrace { get; set; }
}
