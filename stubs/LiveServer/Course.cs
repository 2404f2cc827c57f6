// Part of the lesson backend's stand-in: the course seeded from course.json and what the lesson changes in it.
using System.Text.Json;
using HybridClass.Models;

namespace LiveServer;

public class CourseSeed
{
    public string CourseId { get; set; } = string.Empty;
    public string CourseName { get; set; } = string.Empty;
    public Person Teacher { get; set; } = new();
    public List<Person> Students { get; set; } = [];
    public List<ClassSeed> Classes { get; set; } = [];
    /// <summary>Quick replies per live type (0, 1).</summary>
    public Dictionary<int, List<string>> QuickReplies { get; set; } = [];
    public int LiveType { get; set; }
    /// <summary>Planned start and end (s).</summary>
    public long StartTimestamp { get; set; }
    public long EndTimestamp { get; set; }
    public int MicroLimit { get; set; }
}

public class Person
{
    public string Uid { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}

public class ClassSeed
{
    public string Name { get; set; } = string.Empty;
    public List<string> StudentUids { get; set; } = [];
}

public class Question(int dataType)
{
    public int DataType { get; } = dataType;
    public bool IsOpen { get; set; } = true;
    public Dictionary<string, StudentAnswer> Answers { get; } = [];
}

/// <summary>One course's state; the caller holds its lock.</summary>
public class Course(CourseSeed seed)
{
    private readonly Dictionary<string, string> _roster = seed.Students.ToDictionary(s => s.Uid, s => s.Name);
    private readonly List<string> _online = [];
    private readonly List<string> _stage = [];
    private readonly HashSet<string> _kicked = [];
    private readonly HashSet<string> _invited = [];
    private readonly HashSet<string> _chatMuted = [];
    private readonly Dictionary<string, int> _medals = [];
    private readonly List<ChatMessage> _messages = [];
    private readonly Dictionary<string, Question> _questions = [];
    // Events the teacher's IM and streaming stand-ins poll: each GET takes and clears one queue.
    private readonly List<object> _imEvents = [];
    private readonly List<object> _streamEvents = [];
    private bool _stageOpen = true;
    private bool _allChatMuted;
    private bool _ended;
    private long _actualStart;

    public CourseSeed Seed { get; } = seed;

    private static long NowMs => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    public Envelope GetArgument()
    {
        if (_ended) return Envelope.Fail(40104, "课堂已结束");
        if (_actualStart == 0) _actualStart = NowMs / 1000;
        var forbidden = new List<ForbiddenAction>();
        if (!_stageOpen) forbidden.Add(new ForbiddenAction { Type = ForbiddenActionType.DisableStage });
        if (_allChatMuted) forbidden.Add(new ForbiddenAction { Type = ForbiddenActionType.DisableSendMessage });
        return Envelope.Ok(new LiveArgument
        {
            TeacherInfo = new TeacherInfo { Name = Seed.Teacher.Name },
            ForbiddenActions = forbidden,
            ServerTime = NowMs,
            ActualStartTimestamp = _actualStart,
            StartTimestamp = Seed.StartTimestamp,
            EndTimestamp = Seed.EndTimestamp,
            CourseName = Seed.CourseName,
            ImInfo = new ImInfo { Param = Seed.CourseId },
            LiveInfo = new LiveInfo { Type = Seed.LiveType, PushParam = Seed.CourseId },
        });
    }

    public Envelope GetMembers(int pageNo, int pageSize) => Envelope.Ok(new OnlineMemberInfo
    {
        OnlineStudents = _online.Skip(pageNo * pageSize).Take(pageSize).Select(Student).ToList(),
        TotalCount = _online.Count,
    });

    public Envelope GetMicroList() => Envelope.Ok(new OnlineMicroList { MicroUserIds = [.. _stage] });

    public Envelope GetQuickReplies(int liveType) =>
        Envelope.Ok(Seed.QuickReplies.GetValueOrDefault(liveType, []).Select(c => new QuickReply { Content = c }).ToList());

    public Envelope UpdateInviteList(List<string> uids)
    {
        if (uids.FirstOrDefault(u => !_roster.ContainsKey(u)) is { } unknown) return NotOnRoster(unknown);
        _invited.UnionWith(uids);
        return Envelope.Ok();
    }

    public Envelope GetClasses() => Envelope.Ok(new ExecutiveClassInfo
    {
        Classes = Seed.Classes.Select(c => new ExecutiveClass { Name = c.Name, Students = c.StudentUids.Select(Student).ToList() }).ToList(),
    });

    public Envelope GetInviteInfo(string serverAddress) =>
        Envelope.Ok(new CourseInviteInfo { InviteUrl = $"{serverAddress}/invite/{Uri.EscapeDataString(Seed.CourseId)}" });

    public Envelope Stop()
    {
        _ended = true;
        _stage.Clear();
        _online.Clear();
        Command("courseEnd", new { });
        return Envelope.Ok(new EndCourseData { Duration = _actualStart == 0 ? 0 : NowMs / 1000 - _actualStart });
    }

    public Envelope SwitchMicro(bool isEnabled)
    {
        _stageOpen = isEnabled;
        return Envelope.Ok();
    }

    public Envelope AssignMicro(string uid)
    {
        if (!_stageOpen) return Envelope.Fail(60001, "连麦未开启");
        if (!_online.Contains(uid)) return Envelope.Fail(60003, "学生不在线");
        if (!_stage.Contains(uid))
        {
            if (_stage.Count >= Seed.MicroLimit) return Envelope.Fail(60002, "连麦人数超出限制", new MicroAssignData { MicroLimit = true });
            _stage.Add(uid);
            _streamEvents.Add(new { type = "video", uid, available = true });
        }

        return Envelope.Ok(new MicroAssignData());
    }

    public Envelope StopMicro(List<string> uids)
    {
        foreach (var uid in uids.Where(_stage.Remove)) _streamEvents.Add(new { type = "video", uid, available = false });
        return Envelope.Ok();
    }

    public Envelope SwitchChat(bool on)
    {
        _allChatMuted = on;
        return Envelope.Ok();
    }

    /// <summary><paramref name="on"/> lets the student chat again.</summary>
    public Envelope SwitchStudentChat(string uid, bool on)
    {
        if (!_roster.ContainsKey(uid)) return NotOnRoster(uid);
        if (on) _chatMuted.Remove(uid);
        else _chatMuted.Add(uid);
        return Envelope.Ok();
    }

    public Envelope Kick(string uid)
    {
        if (!_roster.ContainsKey(uid)) return NotOnRoster(uid);
        _online.Remove(uid);
        _stage.Remove(uid);
        _kicked.Add(uid);
        return Envelope.Ok();
    }

    /// <summary>An empty uid gives every online student a medal.</summary>
    public Envelope SendMedal(string uid) => SendMedals(string.IsNullOrEmpty(uid) ? [.. _online] : [uid]);

    public Envelope SendMedals(List<string> uids)
    {
        if (uids.FirstOrDefault(u => !_roster.ContainsKey(u)) is { } unknown) return NotOnRoster(unknown);
        uids.ForEach(u => _medals[u] = _medals.GetValueOrDefault(u) + 1);
        return Envelope.Ok();
    }

    /// <summary>Up to <paramref name="count"/> messages before <paramref name="lastMessageId"/>, the newest when it is empty.</summary>
    public Envelope GetMessages(string? lastMessageId, int count)
    {
        var end = string.IsNullOrEmpty(lastMessageId) ? _messages.Count : Math.Max(0, _messages.FindIndex(m => m.MessageId == lastMessageId));
        var start = Math.Max(0, end - count);
        return Envelope.Ok(new ChatMessagesInfo { ChatMessages = _messages[start..end] });
    }

    public Envelope SendMessage(string text)
    {
        return Envelope.Ok(new ChatMessageInfo { MessageId = AddMessage(Seed.Teacher.Uid, Seed.Teacher.Name, text).MessageId });
    }

    private ChatMessage AddMessage(string uid, string name, string text)
    {
        var message = new ChatMessage(uid, $"m{_messages.Count + 1}", text, (ulong)NowMs) { UserName = name };
        _messages.Add(message);
        return message;
    }

    /// <summary>Type 1 is a choice question (DataType 0); else an activity, whose JSON holds its DataType.</summary>
    public Envelope SendQuestion(int questionType, string questionJson)
    {
        var uid = Guid.NewGuid().ToString("N");
        var dataType = questionType == 1 ? 0 : JsonSerializer.Deserialize<ActivityQuestionData>(questionJson, JsonSerializerOptions.Web)!.DataType;
        _questions[uid] = new Question(dataType);
        return Envelope.Ok(new SendQuestionData { QuestionUid = uid });
    }

    public Envelope EndAnswer(string questionUid)
    {
        if (!_questions.TryGetValue(questionUid, out var question)) return Envelope.Fail(4103, "题目不存在");
        question.IsOpen = false;
        return Envelope.Ok(new EndAnswerData { DataType = question.DataType, AnswerList = [.. question.Answers.Values] });
    }

    public Envelope Join(string uid)
    {
        if (!_roster.ContainsKey(uid)) return NotOnRoster(uid);
        if (_kicked.Contains(uid)) return Envelope.Fail(4105, "已被移出教室");
        if (!_online.Contains(uid)) _online.Add(uid);
        _imEvents.Add(new { type = "notify", notifyType = "Join", uid });
        Command("studentEnter", Student(uid));
        return Envelope.Ok();
    }

    public Envelope Leave(string uid)
    {
        if (!_roster.ContainsKey(uid)) return NotOnRoster(uid);
        _online.Remove(uid);
        _stage.Remove(uid);
        _imEvents.Add(new { type = "notify", notifyType = "Exit", uid });
        return Envelope.Ok();
    }

    public Envelope Chat(string uid, string text)
    {
        if (!_roster.ContainsKey(uid)) return NotOnRoster(uid);
        if (_allChatMuted || _chatMuted.Contains(uid)) return Envelope.Fail(4106, "已被禁言");
        var message = AddMessage(uid, _roster[uid], text);
        _imEvents.Add(new { type = "message", message });
        return Envelope.Ok(new ChatMessageInfo { MessageId = message.MessageId });
    }

    public Envelope Answer(RequestBody body)
    {
        if (!_questions.TryGetValue(body.QuestionUid, out var question) || !question.IsOpen) return Envelope.Fail(4103, "题目不存在或已结束");
        if (!_roster.ContainsKey(body.Uid)) return NotOnRoster(body.Uid);
        question.Answers[body.Uid] = new StudentAnswer { StudentId = body.Uid, Answer = body.Answer, IsRight = body.IsRight, Duration = body.Duration };
        Command("questionAnswer", new AnswerNotifyInfo { QuestionUid = body.QuestionUid, StudentId = body.Uid });
        return Envelope.Ok();
    }

    /// <summary>Queues an IM event (<paramref name="im"/>) or a stream event as given; a student's refused microResult frees the stage as micro/stop does.</summary>
    public Envelope QueueEvent(bool im, JsonElement e)
    {
        if (im && e.TryGetProperty("type", out var type) && type.GetString() == "microResult"
            && e.Deserialize<MicroResult>(JsonSerializerOptions.Web) is { Success: false, Uid: { } uid })
        {
            StopMicro([uid]);
        }

        (im ? _imEvents : _streamEvents).Add(e);
        return Envelope.Ok();
    }

    public Envelope TakeEvents(bool im)
    {
        var queue = im ? _imEvents : _streamEvents;
        var events = queue.ToList();
        queue.Clear();
        return Envelope.Ok(events);
    }

    /// <summary>An IM room command: ImMessageFormat {action, content}.</summary>
    private void Command(string action, object content) => _imEvents.Add(new { type = "command", command = new { action, content } });

    private OnlineStudent Student(string uid) => new() { Uid = uid, Name = _roster.GetValueOrDefault(uid, string.Empty) };

    private static Envelope NotOnRoster(string uid) => Envelope.Fail(4102, $"学生 {uid} 不在本课堂名单中");
}
