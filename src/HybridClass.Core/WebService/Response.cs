/*
 * Defines the shape every backend reply is deserialized into, plus the record handed to
 * LiveWebService's handler after each request.
 */
using HybridClass.Models.Interfaces;
using Newtonsoft.Json;

namespace HybridClass.Core.WebService;

/// <summary>后台接口的返回：{code, message, data}，code 为 0 表示成功</summary>
public class Response<T> : IResponse<T>
{
    /// <summary>
    /// Derived from the code and left out of JSON, so only code 0 means success. The -1 produced
    /// for a local failure reads false.
    /// </summary>
    [JsonIgnore]
    public bool Success => ErrorCode == 0;

    [JsonProperty("code")]
    public int ErrorCode { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; } = string.Empty;

    [JsonProperty("data")]
    public T? Data { get; set; }
}

/// <summary>
/// Used for calls whose data is not read; Data takes whatever JSON value arrives.
/// </summary>
public class Response : Response<object>, IResponse
{
}

/// <summary>一次请求的结果，交给 LiveWebService 的处理方法</summary>
public class ResponseInfo
{
    public ResponseInfo(IResponse<object> response, string? requestType, string? requestUrl)
    {
        Response    = response;
        RequestType = requestType;
        RequestUrl  = requestUrl;
    }

    public IResponse<object> Response { get; }

    public string? RequestType { get; }

    public string? RequestUrl { get; }
}
