/*
 * Runs LiveWebService against an in-process LiveServer that is started fresh for each test on a
 * loopback port the OS picks. InitializeAsync points the static GlobalInformation.CommandOptions
 * at that server and builds the service with a handler that records every ResponseInfo in _seen.
 * The tests change those static options, so they share one collection with parallel runs turned
 * off. Some tests also call the server directly over HttpClient to join students or post answers,
 * then check what the service reads back. The last test reads the queued room commands through
 * InstantMessagingStandIn.
 */
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using HybridClass.Core.IM.General;
using HybridClass.Core.WebService;
using HybridClass.Models;
using HybridClass.Models.Interfaces;
using LiveServer;
using LiveSdk;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;

namespace HybridClass.Tests.WebService;

/// <summary>Tests that set GlobalInformation.CommandOptions.ServerUrl join this collection, so they never run at once.</summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class LiveServerCollection
{
    /// <summary>
    /// The same constant is used by the collection definition and by the [Collection] attribute
    /// below, so the two names always match.
    /// </summary>
    public const string Name = "LiveServer";
}

/// <summary>LiveWebService against the lesson backend's replacement, a fresh one per test.</summary>
[Collection(LiveServerCollection.Name)]
public class LiveWebServiceTests : IAsyncLifetime
{
    private const string CourseId = "course-1";
    /// <summary>
    /// The handler appends each ResponseInfo here in call order, and the handler tests index into
    /// it by that order.
    /// </summary>
    private readonly List<ResponseInfo> _seen = [];
    private WebApplication _server = null!;
    private LiveWebService _service = null!;

    public async Task InitializeAsync()
    {
        // Port 0 lets the OS choose a free port, and the bound address is read back from
        // _server.Urls. A Warning log level keeps request logging out of the test output.
        _server = LiveServerApp.Build(["--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default", "Warning"]);
        await _server.StartAsync();
        // The service reads ServerUrl on each call, not once at construction, which is why
        // UnreachableBackend can redirect _service after it is built.
        GlobalInformation.CommandOptions.ServerUrl = _server.Urls.First();
        GlobalInformation.CommandOptions.UserId = "teacher-1";
        _service = new LiveWebService(_seen.Add);
    }

    public async Task DisposeAsync()
    {
        // The server is stopped before it is disposed, so the next test's InitializeAsync starts
        // from a fresh server.
        await _server.StopAsync();
        await _server.DisposeAsync();
    }

    [Fact]
    public async Task GetLiveArgument_ComesBackWithItsFields()
    {
        // Taken before the call, so ServerTime in milliseconds must fall within [now, now + 5000].
        // ActualStartTimestamp is compared in seconds: with now = 12,345 ms, it must lie between
        // 12 and ServerTime / 1000.
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        var response = await _service.GetLiveArgumentAsync(CourseId);

        Assert.True(response.Success);
        var argument = response.Data!;
        Assert.Equal("王老师", argument.TeacherInfo.Name);
        Assert.Equal("三年级数学：分数的初步认识", argument.CourseName);
        Assert.InRange(argument.ServerTime, now, now + 5000);
        Assert.InRange(argument.ActualStartTimestamp, now / 1000, argument.ServerTime / 1000);
        Assert.True(argument.EndTimestamp > argument.StartTimestamp);
        Assert.Equal(CourseId, argument.ImInfo.Param);
    }

    [Fact]
    public async Task GetLiveArgument_UnknownOrEndedCourse_FailsWithItsCode()
    {
        var unknown = await _service.GetLiveArgumentAsync("no-such-course");
        Assert.False(unknown.Success);
        // An unknown course gives 4101 and null Data, while a course that was stopped gives 40104.
        Assert.Equal(4101, unknown.ErrorCode);
        Assert.Null(unknown.Data);

        // The course is fetched once and then stopped. After StopLiveAsync succeeds, the same
        // request fails with 40104.
        await _service.GetLiveArgumentAsync(CourseId);
        var stop = await _service.StopLiveAsync(CourseId);
        Assert.True(stop.Success);
        Assert.NotNull(stop.Data);

        var ended = await _service.GetLiveArgumentAsync(CourseId);
        Assert.False(ended.Success);
        Assert.Equal(40104, ended.ErrorCode);
    }

    [Fact]
    public async Task TeacherCallFromAnotherUser_ComesBackAs4001()
    {
        // This changes the user after _service was built and still affects the next request, so
        // the user id is also read per call. InitializeAsync restores teacher-1 for the next test.
        GlobalInformation.CommandOptions.UserId = "teacher-2";

        var response = await _service.GetLiveArgumentAsync(CourseId);

        Assert.Equal((false, 4001), (response.Success, response.ErrorCode));
    }

    [Fact]
    public async Task Handler_SeesEachRequestAndItsResponse()
    {
        var argument = await _service.GetLiveArgumentAsync(CourseId);
        var micro = await _service.SwitchMicroAsync(CourseId, false);

        // Each call produces exactly one entry. Assert.Same shows the handler receives the same
        // response object that the caller gets back.
        Assert.Equal(2, _seen.Count);
        Assert.Same(argument, _seen[0].Response);
        Assert.Equal("GET", _seen[0].RequestType);
        Assert.Equal($"{GlobalInformation.CommandOptions.ServerUrl}/api/live/{CourseId}/argument", _seen[0].RequestUrl);
        Assert.Same(micro, _seen[1].Response);
        Assert.Equal("POST", _seen[1].RequestType);
    }

    [Fact]
    public async Task Handler_WhatItThrowsReachesTheCaller()
    {
        // A throwing handler is not turned into a failed response: the exception escapes the
        // awaited service call.
        var service = new LiveWebService(_ => throw new TokenExpireException("token 已失效"));

        await Assert.ThrowsAsync<TokenExpireException>(() => service.GetOnlineMicroListAsync(CourseId));
    }

    [Fact]
    public async Task UnreachableBackend_GivesFailedResponse()
    {
        // Binding to port 0 and stopping right away leaves a port that nothing listens on, so the
        // connection is refused.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        GlobalInformation.CommandOptions.ServerUrl = $"http://127.0.0.1:{port}";

        var response = await _service.GetLiveArgumentAsync(CourseId);

        Assert.False(response.Success);
        // A transport failure comes back as ErrorCode -1 with a message, and the handler is still
        // called once with that response.
        Assert.Equal(-1, response.ErrorCode);
        Assert.NotEmpty(response.Message);
        Assert.Same(response, Assert.Single(_seen).Response);
    }

    [Fact]
    public async Task AssignStudentMicro_FullStage_ComesBackAs60002WithMicroLimit()
    {
        // Six students join through the raw HTTP endpoint before the teacher assigns each one. The
        // test does not fix the seat count, only that the first assignment succeeds and some later
        // one fails with 60002. First throws if every assignment succeeds.
        string[] uids = ["s1", "s2", "s3", "s4", "s5", "s6"];
        using var client = new HttpClient();
        foreach (var uid in uids)
        {
            var join = await client.PostAsJsonAsync($"{GlobalInformation.CommandOptions.ServerUrl}/api/live/{CourseId}/join", new { uid });
            join.EnsureSuccessStatusCode();
        }

        var responses = new List<IResponse<MicroAssignData?>>();
        foreach (var uid in uids)
        {
            responses.Add(await _service.AssignStudentMicroAsync(CourseId, uid));
        }

        Assert.True(responses[0].Success);
        var full = responses.First(r => !r.Success);
        Assert.Equal(60002, full.ErrorCode);
        Assert.True(full.Data?.MicroLimit);
    }

    [Fact]
    public async Task ChatMessagesAndAnswers_ComeBackAsModels()
    {
        // The message returned by the send is matched by its id in the history, and the sender's
        // name comes from the server's teacher.
        var sent = await _service.SendChatMessageAsync(CourseId, "同学们好");
        var history = await _service.PullChatHistoryMessagesAsync(CourseId, string.Empty, 50);

        var message = Assert.Single(history.Data!.ChatMessages);
        Assert.Equal(sent.Data!.MessageId, message.MessageId);
        Assert.Equal("同学们好", message.Message);
        Assert.Equal("王老师", message.UserName);

        // The student's answer is posted straight to the backend. EndAnswerAsync must then return
        // it with the same fields, Duration included as a long.
        var question = await _service.SendQuestionAsync(CourseId, 1, "{\"OptionCount\":4,\"CorrectAnswer\":\"A\"}");
        var questionUid = question.Data!.QuestionUid;
        using var client = new HttpClient();
        var answer = await client.PostAsJsonAsync($"{GlobalInformation.CommandOptions.ServerUrl}/api/live/{CourseId}/answer",
                                                  new { questionUid, uid = "s1", answer = "A", isRight = true, duration = 1500 });
        answer.EnsureSuccessStatusCode();
        var end = await _service.EndAnswerAsync(CourseId, questionUid);

        Assert.Equal(0, end.Data!.DataType);
        var studentAnswer = Assert.Single(end.Data.AnswerList);
        Assert.Equal(("s1", "A", true, 1500L), (studentAnswer.StudentId, studentAnswer.Answer, studentAnswer.IsRight, studentAnswer.Duration));
    }

    [Fact]
    public async Task RoomCommands_AsQueued_ReadTheWayLiveModuleBaseReadsThem()
    {
        GlobalInformation.CommandOptions.LiveId = CourseId;
        var questionUid = (await _service.SendQuestionAsync(CourseId, 1, "{}")).Data!.QuestionUid;
        using var client = new HttpClient();
        var url = $"{GlobalInformation.CommandOptions.ServerUrl}/api/live/{CourseId}";
        (await client.PostAsJsonAsync(url + "/join", new { uid = "s1" })).EnsureSuccessStatusCode();
        (await client.PostAsJsonAsync(url + "/answer", new { questionUid, uid = "s1", answer = "A", isRight = true, duration = 1 }))
            .EnsureSuccessStatusCode();
        var commands = new List<string>();
        // Completes when the second command arrives. The event may fire off the test thread, so
        // the list is locked.
        var both = new TaskCompletionSource();
        using var im = new InstantMessagingStandIn();
        im.OnReceiveRoomCommand += (_, e) =>
        {
            lock (commands)
            {
                commands.Add(e.Command);
                // SetResult runs only when the count reaches exactly 2, so a third command cannot
                // complete the source a second time.
                if (commands.Count == 2) both.SetResult();
            }
        };

        await im.JoinRoomAsync("teacher-1", CourseId);
        // The 10-second limit makes a missing command fail with a timeout instead of hanging the
        // run.
        await both.Task.WaitAsync(TimeSpan.FromSeconds(10));

        // Each command is an ImMessageFormat keyed by its Action, and its Content is kept as a
        // string for a second deserialization. ToDictionary throws if an action repeats.
        var read = commands.Select(JsonConvert.DeserializeObject<ImMessageFormat>).ToDictionary(c => c!.Action, c => c!.Content.ToString()!);
        Assert.Equal("s1", JsonConvert.DeserializeObject<OnlineStudent>(read["studentEnter"])!.Uid);
        var answer = JsonConvert.DeserializeObject<AnswerNotifyInfo>(read["questionAnswer"])!;
        Assert.Equal((questionUid, "s1"), (answer.QuestionUid, answer.StudentId));
    }
}
