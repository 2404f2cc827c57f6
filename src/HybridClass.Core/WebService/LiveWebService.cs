/*
 * Calls the live-classroom backend over HTTP with JSON. Each public method names an HTTP verb, a
 * sub-path under the live id and an optional body, and passes them to SendAsync. SendAsync builds
 * the address, adds the user id header, parses the reply into a {code, message, data} envelope and
 * deserializes it into the caller's response type. Network failures, timeouts and unparsable
 * bodies do not throw; they become an envelope with code -1 and the exception message, so callers
 * see Success false. Every response, failed or not, goes to the handler before it is returned.
 */
using System.Text;
using HybridClass.Models;
using HybridClass.Models.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HybridClass.Core.WebService;

/// <summary>
/// 后台接口的 HTTP/JSON 客户端，地址是 GlobalInformation.CommandOptions.ServerUrl，每次请求带上用户 id（X-User-Id）。
/// 每次请求后把结果交给 handler（它抛出的异常会传给调用方）。
/// </summary>
public class LiveWebService : ILiveWebService
{
    /// <summary>
    /// One client is shared by all instances and requests. A request that runs past 15 seconds is
    /// cancelled and surfaces as TaskCanceledException, which SendAsync turns into code -1.
    /// </summary>
    private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(15) };
    /// <summary>
    /// Called after every request with the response, verb and address. An exception it throws
    /// propagates to the awaiting caller in place of the response.
    /// </summary>
    private readonly Action<ResponseInfo> _handler;

    public LiveWebService(Action<ResponseInfo> handler) => _handler = handler;

    public async Task<IResponse<LiveArgument?>> GetLiveArgumentAsync(string liveId) =>
        await SendAsync<Response<LiveArgument?>>(HttpMethod.Get, liveId, "argument");

    /// <summary>
    /// The paging values go into the query string as plain integers, which need no escaping.
    /// </summary>
    public async Task<IResponse<OnlineMemberInfo?>> GetOnlineMemberInfoAsync(string liveId, int pageNo, int pageSize) =>
        await SendAsync<Response<OnlineMemberInfo?>>(HttpMethod.Get, liveId, $"members?pageNo={pageNo}&pageSize={pageSize}");

    public async Task<IResponse<OnlineMicroList>> GetOnlineMicroListAsync(string liveId) =>
        await SendAsync<Response<OnlineMicroList>>(HttpMethod.Get, liveId, "micro");

    public async Task<IResponse<List<QuickReply>>> GetChatMessageTemplatesAsync(string liveId, int liveType) =>
        await SendAsync<Response<List<QuickReply>>>(HttpMethod.Get, liveId, $"quick-replies?liveType={liveType}");

    /// <summary>
    /// Anonymous bodies serialize with their member names as JSON keys, so this posts
    /// {"studentUids":[...]}. Renaming the variable changes what the server receives.
    /// </summary>
    public async Task<IResponse> UpdateInviteListAsync(string liveId, List<string> studentUids) =>
        await SendAsync<Response>(HttpMethod.Post, liveId, "invite", new { studentUids });

    public async Task<IResponse<ExecutiveClassInfo?>> GetExecutiveClassInfoAsync(string liveId) =>
        await SendAsync<Response<ExecutiveClassInfo?>>(HttpMethod.Get, liveId, "classes");

    public async Task<IResponse<CourseInviteInfo?>> GetCourseInviteInfoAsync(string liveId) =>
        await SendAsync<Response<CourseInviteInfo?>>(HttpMethod.Get, liveId, "invite");

    public async Task<IResponse<EndCourseData?>> StopLiveAsync(string liveId) =>
        await SendAsync<Response<EndCourseData?>>(HttpMethod.Post, liveId, "stop");

    public async Task<IResponse> SwitchMicroAsync(string liveId, bool isEnabled) =>
        await SendAsync<Response>(HttpMethod.Post, liveId, "micro/switch", new { isEnabled });

    public async Task<IResponse<MicroAssignData?>> AssignStudentMicroAsync(string liveId, string studentUid) =>
        await SendAsync<Response<MicroAssignData?>>(HttpMethod.Post, liveId, "micro/assign", new { studentUid });

    public async Task<IResponse> StopAssignStudentMicroAsync(string liveId, List<string> studentUids) =>
        await SendAsync<Response>(HttpMethod.Post, liveId, "micro/stop", new { studentUids });

    public async Task<IResponse> SwitchChatAsync(string liveId, bool on) =>
        await SendAsync<Response>(HttpMethod.Post, liveId, "chat/switch", new { on });

    public async Task<IResponse> SwitchStudentChatAsync(string liveId, string studentUid, bool on) =>
        await SendAsync<Response>(HttpMethod.Post, liveId, "chat/student-switch", new { studentUid, on });

    public async Task<IResponse> KickStudentOutAsync(string liveId, string studentUid) =>
        await SendAsync<Response>(HttpMethod.Post, liveId, "kick", new { studentUid });

    public async Task<IResponse> SendMedalAsync(string liveId, string studentUid) =>
        await SendAsync<Response>(HttpMethod.Post, liveId, "medal", new { studentUid });

    public async Task<IResponse> SendMedalsAsync(string liveId, List<string> studentUids) =>
        await SendAsync<Response>(HttpMethod.Post, liveId, "medals", new { studentUids });

    /// <summary>
    /// A null lastMessageId is sent as an empty value, and any other id is percent-escaped. The
    /// chat window passes null when no older message is shown.
    /// </summary>
    public async Task<IResponse<ChatMessagesInfo?>> PullChatHistoryMessagesAsync(string liveId, string lastMessageId, int count) =>
        await SendAsync<Response<ChatMessagesInfo?>>(HttpMethod.Get, liveId,
                                                     $"messages?lastMessageId={Uri.EscapeDataString(lastMessageId ?? "")}&count={count}");

    public async Task<IResponse<ChatMessageInfo>> SendChatMessageAsync(string liveId, string message) =>
        await SendAsync<Response<ChatMessageInfo>>(HttpMethod.Post, liveId, "messages", new { message });

    public async Task<IResponse<SendQuestionData?>> SendQuestionAsync(string liveId, int questionType, string questionJson) =>
        await SendAsync<Response<SendQuestionData?>>(HttpMethod.Post, liveId, "question", new { questionType, questionJson });

    public async Task<IResponse<EndAnswerData?>> EndAnswerAsync(string liveId, string questionUid) =>
        await SendAsync<Response<EndAnswerData?>>(HttpMethod.Post, liveId, "question/end", new { questionUid });

    /// <summary>
    /// TResponse must be readable as IResponse&lt;object?&gt; so it can be handed to the handler.
    /// Response, and Response&lt;T&gt; for a reference-typed T, meet this.
    /// </summary>
    private async Task<TResponse> SendAsync<TResponse>(HttpMethod method, string liveId, string path, object? body = null)
        where TResponse : IResponse<object?>
    {
        // Trailing slashes on the server address are trimmed so the join has exactly one. For
        // example, a base ending in "/" with live id "a b" and path "micro" gives
        // ".../api/live/a%20b/micro". The path is appended as given, query string included.
        var url = $"{GlobalInformation.CommandOptions.ServerUrl.TrimEnd('/')}/api/live/{Uri.EscapeDataString(liveId)}/{path}";
        JObject envelope;
        try
        {
            using var request = new HttpRequestMessage(method, url);
            // Every request, GET included, carries the current user id from the command line.
            request.Headers.Add("X-User-Id", GlobalInformation.CommandOptions.UserId);
            // GET calls pass no body, so no content or content type is set.
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }

            using var reply = await Client.SendAsync(request);
            // The body is parsed whatever the HTTP status, so the envelope's code alone decides
            // Success.
            envelope = JObject.Parse(await reply.Content.ReadAsStringAsync());
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or JsonReaderException)
        {
            // Only these three failure types are turned into a result. Any other exception
            // propagates without the handler being called.
            Log.Error($"请求后台接口失败 {method} {url}", e);
            // Code -1 is non-zero, so Success reads false, and Data keeps its default.
            envelope = new JObject { ["code"] = -1, ["message"] = e.Message };
        }

        // Fields missing from the envelope keep their defaults; for example, a reply without
        // "data" leaves Data null.
        var response = envelope.ToObject<TResponse>()!;
        // The cast relies on IResponse being covariant, so the typed data reaches the handler as
        // object.
        _handler(new ResponseInfo((IResponse<object>)response, method.Method, url));
        return response;
    }
}
