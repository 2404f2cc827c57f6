/*
 * Typed data carried in backend replies: online members, microphone list, quick replies, classes,
 * invite link, chat history, and question and answer results. It also holds the whiteboard
 * activity, the choice-question settings, the answer notice and the microphone result. All are
 * plain settable properties, and lists and most strings default to empty, so fields missing from
 * the JSON leave empty values rather than null.
 */
namespace HybridClass.Models;

public class EndCourseData
{
    /// <summary>课堂时长（秒）</summary>
    public long Duration { get; set; }
}

public class OnlineMemberInfo
{
    public List<OnlineStudent> OnlineStudents { get; set; } = new();

    public int TotalCount { get; set; }
}

public class OnlineStudent
{
    public string Uid { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;
}

public class OnlineMicroList
{
    public List<string> MicroUserIds { get; set; } = new();
}

public class QuickReply
{
    public string Content { get; set; } = string.Empty;
}

/// <summary>行政班及其学生</summary>
public class ExecutiveClassInfo
{
    public List<ExecutiveClass> Classes { get; set; } = new();
}

public class ExecutiveClass
{
    public string Name { get; set; } = string.Empty;

    public List<OnlineStudent> Students { get; set; } = new();
}

public class CourseInviteInfo
{
    public string? InviteUrl { get; set; }
}

public class MicroAssignData
{
    /// <summary>连麦人数已达上限</summary>
    public bool MicroLimit { get; set; }
}

public class ChatMessagesInfo
{
    /// <summary>
    /// Elements deserialize through ChatMessage's JsonConstructor. UserName and HasBeenRead keep
    /// their defaults unless the JSON carries them.
    /// </summary>
    public List<ChatMessage> ChatMessages { get; set; } = new();
}

public class ChatMessageInfo
{
    public string MessageId { get; set; } = string.Empty;
}

public class SendQuestionData
{
    public string QuestionUid { get; set; } = string.Empty;
}

public class EndAnswerData
{
    /// <summary>0 选择题，2 配对活动，3 计时配对活动</summary>
    public int DataType { get; set; }

    /// <summary>
    /// One entry per student answer, each with correctness and time taken.
    /// </summary>
    public List<StudentAnswer> AnswerList { get; set; } = new();
}

/// <summary>一个学生提交的答案</summary>
public class StudentAnswer
{
    public string StudentId { get; set; } = string.Empty;

    public string Answer { get; set; } = string.Empty;

    public bool IsRight { get; set; }

    /// <summary>作答用时（毫秒）</summary>
    public long Duration { get; set; }
}

/// <summary>课件页面上的课堂活动</summary>
public class ActivityQuestionData
{
    public string? CoursewareId { get; set; }

    /// <summary>2 配对活动，3 计时配对活动</summary>
    public int DataType { get; set; }
}

/// <summary>答题卡的选择题</summary>
public class ChoiceQuestionData
{
    public int OptionCount { get; set; }

    /// <summary>正确选项，如 "A" 或 "AC"</summary>
    public string CorrectAnswer { get; set; } = string.Empty;
}

public class AnswerNotifyInfo
{
    /// <summary>
    /// Both ids may be null.
    /// </summary>
    public string? QuestionUid { get; set; }

    public string? StudentId { get; set; }
}

/// <summary>
/// Payload of IInstantMessaging.OnMicroResult.
/// </summary>
public class MicroResult
{
    public bool Success { get; set; }

    public string? Uid { get; set; }
}
