// Part of the stand-ins for the streaming SDK and the IM SDK (not rebuilt): instead of the SDKs' servers, their
// events come from the backend replacement's event queues of the course, GET /api/live/{liveId}/events/{im|stream}.
using System.Text;
using HybridClass.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LiveSdk;

/// <summary>Polls one event queue of the course every 500 ms between Start and Stop.</summary>
internal sealed class EventQueuePoller
{
    private const int MaxFailures = 3;
    private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(5) };
    private readonly string _queue;
    private CancellationTokenSource? _cts;

    public EventQueuePoller(string queue) => _queue = queue;

    public static string Url(string path) =>
        $"{GlobalInformation.CommandOptions.ServerUrl.TrimEnd('/')}/api/live/{Uri.EscapeDataString(GlobalInformation.CommandOptions.LiveId)}/{path}";

    public static async Task PostAsync(string path, object body)
    {
        try
        {
            using var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            using var reply = await Client.PostAsync(Url(path), content);
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
        {
            Log.Error($"[LiveSdk] 发送失败 {path}", e);
        }
    }

    /// <param name="raise">called with each event, in order</param>
    /// <param name="unreachable">called once, and polling ends until the next Start, after <see cref="MaxFailures"/> failed polls in a row</param>
    public void Start(Action<JObject> raise, Action? unreachable = null)
    {
        if (_cts != null) return;
        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        Task.Run(async () =>
        {
            var failures = 0;
            while (!token.IsCancellationRequested)
            {
                JArray events;
                try
                {
                    var reply = JObject.Parse(await Client.GetStringAsync(Url("events/" + _queue), token));
                    events = reply["data"] as JArray ?? new JArray();
                    failures = 0;
                }
                catch (Exception e) when (e is HttpRequestException or TaskCanceledException or JsonReaderException)
                {
                    if (token.IsCancellationRequested) return;
                    if (++failures == MaxFailures && unreachable != null)
                    {
                        Log.Error($"[LiveSdk] 无法连接后台 {_queue}", e);
                        Stop();
                        unreachable();
                        return;
                    }

                    events = new JArray();
                }

                foreach (JObject e in events.OfType<JObject>())
                {
                    try
                    {
                        raise(e);
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"[LiveSdk] 处理事件失败 {e.ToString(Formatting.None)}", ex);
                    }
                }

                await Task.Delay(500, token).ContinueWith(_ => { });
            }
        });
    }

    public void Stop()
    {
        _cts?.Cancel();
        _cts = null;
    }
}
