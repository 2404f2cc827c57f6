/*
 * Contract for the classroom backend calls. Each call is scoped by the live id and answered as an
 * IResponse whose Data holds the typed result. LiveWebService implements it and reports transport
 * failures as code -1 instead of throwing.
 */
namespace HybridClass.Models.Interfaces;

/// <summary>直播课堂的后台接口</summary>
public interface ILiveWebService
{
    Task<IResponse<LiveArgument?>> GetLiveArgumentAsync(string liveId);

    Task<IResponse<OnlineMemberInfo?>> GetOnlineMemberInfoAsync(string liveId, int pageNo, int pageSize);

    Task<IResponse<OnlineMicroList>> GetOnlineMicroListAsync(string liveId);

    Task<IResponse<List<QuickReply>>> GetChatMessageTemplatesAsync(string liveId, int liveType);

    Task<IResponse> UpdateInviteListAsync(string liveId, List<string> studentUids);

    Task<IResponse<ExecutiveClassInfo?>> GetExecutiveClassInfoAsync(string liveId);

    Task<IResponse<CourseInviteInfo?>> GetCourseInviteInfoAsync(string liveId);

    Task<IResponse<EndCourseData?>> StopLiveAsync(string liveId);

    Task<IResponse> SwitchMicroAsync(string liveId, bool isEnabled);

    Task<IResponse<MicroAssignData?>> AssignStudentMicroAsync(string liveId, string studentUid);

    Task<IResponse> StopAssignStudentMicroAsync(string liveId, List<string> studentUids);

    Task<IResponse> SwitchChatAsync(string liveId, bool on);

    Task<IResponse> SwitchStudentChatAsync(string liveId, string studentUid, bool on);

    Task<IResponse> KickStudentOutAsync(string liveId, string studentUid);

    Task<IResponse> SendMedalAsync(string liveId, string studentUid);

    Task<IResponse> SendMedalsAsync(string liveId, List<string> studentUids);

    /// <summary>
    /// lastMessageId is the oldest message currently shown; HybridChatWindow may pass null here.
    /// </summary>
    Task<IResponse<ChatMessagesInfo?>> PullChatHistoryMessagesAsync(string liveId, string lastMessageId, int count);

    Task<IResponse<ChatMessageInfo>> SendChatMessageAsync(string liveId, string message);

    /// <summary>
    /// The returned QuestionUid is the id EndAnswerAsync takes.
    /// </summary>
    Task<IResponse<SendQuestionData?>> SendQuestionAsync(string liveId, int questionType, string questionJson);

    /// <summary>
    /// The result's DataType tells which kind of question the answer list belongs to.
    /// </summary>
    Task<IResponse<EndAnswerData?>> EndAnswerAsync(string liveId, string questionUid);
}
