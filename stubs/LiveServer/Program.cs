// Stands in for the lesson backend: the web API behind ILiveWebService, one course held in memory,
// seeded from course.json. Every answer is the envelope {code, message, data}; code 0 is success.
using System.Text.Json;
using LiveServer;

LiveServerApp.Build(args).Run();

namespace LiveServer
{
    public static class LiveServerApp
    {
        /// <summary>The server with its routes, listening where --urls says (tests start it in-process).</summary>
        public static WebApplication Build(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "course.json"));
            var course = new Course(JsonSerializer.Deserialize<CourseSeed>(json, JsonSerializerOptions.Web)!);

            Envelope With(string liveId, Func<Course, Envelope> action)
            {
                if (liveId != course.Seed.CourseId) return Envelope.Fail(4101, "教室不存在");
                lock (course) return action(course);
            }

            // The teacher's client sends its user id: another user's login has lapsed. The stand-ins and students send none.
            app.Use((context, next) => context.Request.Headers["X-User-Id"] is [{ } user] && user != course.Seed.Teacher.Uid
                ? context.Response.WriteAsJsonAsync(Envelope.Fail(4001, "用户登录信息已失效"))
                : next(context));

            var live = app.MapGroup("/api/live/{liveId}");
            live.MapGet("/argument", (string liveId) => With(liveId, c => c.GetArgument()));
            live.MapGet("/members", (string liveId, int pageNo, int pageSize) => With(liveId, c => c.GetMembers(pageNo, pageSize)));
            live.MapGet("/micro", (string liveId) => With(liveId, c => c.GetMicroList()));
            live.MapGet("/quick-replies", (string liveId, int liveType) => With(liveId, c => c.GetQuickReplies(liveType)));
            live.MapPost("/invite", (string liveId, RequestBody b) => With(liveId, c => c.UpdateInviteList(b.StudentUids)));
            live.MapGet("/classes", (string liveId) => With(liveId, c => c.GetClasses()));
            live.MapGet("/invite", (string liveId, HttpRequest r) => With(liveId, c => c.GetInviteInfo($"{r.Scheme}://{r.Host}")));
            live.MapPost("/stop", (string liveId) => With(liveId, c => c.Stop()));
            live.MapPost("/micro/switch", (string liveId, RequestBody b) => With(liveId, c => c.SwitchMicro(b.IsEnabled)));
            live.MapPost("/micro/assign", (string liveId, RequestBody b) => With(liveId, c => c.AssignMicro(b.StudentUid)));
            live.MapPost("/micro/stop", (string liveId, RequestBody b) => With(liveId, c => c.StopMicro(b.StudentUids)));
            live.MapPost("/chat/switch", (string liveId, RequestBody b) => With(liveId, c => c.SwitchChat(b.On)));
            live.MapPost("/chat/student-switch", (string liveId, RequestBody b) => With(liveId, c => c.SwitchStudentChat(b.StudentUid, b.On)));
            live.MapPost("/kick", (string liveId, RequestBody b) => With(liveId, c => c.Kick(b.StudentUid)));
            live.MapPost("/medal", (string liveId, RequestBody b) => With(liveId, c => c.SendMedal(b.StudentUid)));
            live.MapPost("/medals", (string liveId, RequestBody b) => With(liveId, c => c.SendMedals(b.StudentUids)));
            live.MapGet("/messages", (string liveId, string? lastMessageId, int count) => With(liveId, c => c.GetMessages(lastMessageId, count)));
            live.MapPost("/messages", (string liveId, RequestBody b) => With(liveId, c => c.SendMessage(b.Message)));
            live.MapPost("/question", (string liveId, RequestBody b) => With(liveId, c => c.SendQuestion(b.QuestionType, b.QuestionJson)));
            live.MapPost("/question/end", (string liveId, RequestBody b) => With(liveId, c => c.EndAnswer(b.QuestionUid)));

            // What students' apps would do, for trying the lesson without them.
            live.MapPost("/join", (string liveId, RequestBody b) => With(liveId, c => c.Join(b.Uid)));
            live.MapPost("/answer", (string liveId, RequestBody b) => With(liveId, c => c.Answer(b)));
            live.MapPost("/leave", (string liveId, RequestBody b) => With(liveId, c => c.Leave(b.Uid)));
            live.MapPost("/chat", (string liveId, RequestBody b) => With(liveId, c => c.Chat(b.Uid, b.Text)));
            live.MapPost("/events/im", (string liveId, JsonElement e) => With(liveId, c => c.QueueEvent(true, e)));
            live.MapPost("/events/stream", (string liveId, JsonElement e) => With(liveId, c => c.QueueEvent(false, e)));

            // What the teacher's IM and streaming stand-ins call.
            live.MapGet("/events/im", (string liveId) => With(liveId, c => c.TakeEvents(true)));
            live.MapGet("/events/stream", (string liveId) => With(liveId, c => c.TakeEvents(false)));
            live.MapPost("/command", (string liveId, RequestBody b) => With(liveId, _ =>
            {
                app.Logger.LogInformation("IM command to {Uid}: {Command}", b.Uid, b.Command);
                return Envelope.Ok();
            }));
            return app;
        }
    }

    public record Envelope(int Code, string Message, object? Data = null)
    {
        public static Envelope Ok(object? data = null) => new(0, "ok", data);

        public static Envelope Fail(int code, string message, object? data = null) => new(code, message, data);
    }

    /// <summary>Every POST body: each route reads the fields it needs.</summary>
    public class RequestBody
    {
        public string Uid { get; set; } = string.Empty;
        public string StudentUid { get; set; } = string.Empty;
        public List<string> StudentUids { get; set; } = [];
        public bool On { get; set; }
        public bool IsEnabled { get; set; }
        public string Message { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;
        public string Command { get; set; } = string.Empty;
        public int QuestionType { get; set; }
        public string QuestionJson { get; set; } = "{}";
        public string QuestionUid { get; set; } = string.Empty;
        public string Answer { get; set; } = string.Empty;
        public bool IsRight { get; set; }
        public long Duration { get; set; }
    }
}
