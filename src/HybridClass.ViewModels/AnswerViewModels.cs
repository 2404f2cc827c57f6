/*
 * Bindable state for choice-question answer sheets and match activities. InitializeAnswerInfo or
 * InitializeActiveInfo starts a question: it sets its uid, replaces the progress with one sized to
 * the online count, clears old results and moves to the answering or running state. AnswerAnalyzer
 * later writes OptionResults, CorrectCount or RankedStudents. AnswerSheetSettingViewModel rebuilds
 * its lettered options whenever the option count changes, and it derives the correct-answer string
 * from them.
 */
namespace HybridClass.UI;

public enum ActivityState
{
    None,
    ActivityRunning,
    ActivityEnd,
}

public enum AnswerSheetState
{
    Setting,
    Answering,
    AnswerEnd,
}

/// <summary>答题进度</summary>
public class StudentAnswerProgressViewModel : ViewModelBase
{
    /// <summary>
    /// TotalCount has no setter, so each question gets a new progress object instead of an updated
    /// one.
    /// </summary>
    public StudentAnswerProgressViewModel(int totalCount) => TotalCount = totalCount;

    /// <summary>已作答学生的 uid</summary>
    public HashSet<string> CompletedStudents { get; } = new();

    /// <summary>
    /// Not derived from CompletedStudents; code that adds a uid has to set this count as well.
    /// </summary>
    public int CompletedCount { get; set => SetProperty(ref field, value); }

    public int TotalCount { get; }

    public bool IsErrorHintVisible { get; set => SetProperty(ref field, value); }
}

/// <summary>课堂活动（配对、计时配对）</summary>
public class ActivityViewModel : ViewModelBase
{
    public string? QuestionUid { get; private set => SetProperty(ref field, value); }

    /// <summary>
    /// Until InitializeActiveInfo runs, progress is an empty placeholder with a total of 0.
    /// </summary>
    public StudentAnswerProgressViewModel Progress { get; private set => SetProperty(ref field, value); } = new(0);

    public ActivityState ActivityState { get; set => SetProperty(ref field, value); }

    /// <summary>计时配对活动，结果显示用时</summary>
    public bool IsTimingActivity { get; set => SetProperty(ref field, value); }

    /// <summary>答对的学生，按名次</summary>
    public IReadOnlyList<ActivityResult> RankedStudents { get; set => SetProperty(ref field, value); } = [];

    /// <summary>
    /// The state is set last, so anything reacting to ActivityRunning already sees the new uid,
    /// progress and cleared ranking.
    /// </summary>
    public void InitializeActiveInfo(string questionUid, int onlineCount)
    {
        QuestionUid    = questionUid;
        Progress       = new StudentAnswerProgressViewModel(onlineCount);
        RankedStudents = [];
        ActivityState  = ActivityState.ActivityRunning;
    }
}

public record ActivityResult(int Rank, string Name, TimeSpan Duration);

/// <summary>答题卡（选择题）</summary>
public class AnswerSheetViewModel : ViewModelBase
{
    public bool IsLoadingVisible { get; set => SetProperty(ref field, value); }

    public AnswerSheetSettingViewModel Setting { get; } = new();

    public string? QuestionUid { get; private set => SetProperty(ref field, value); }

    public StudentAnswerProgressViewModel Progress { get; private set => SetProperty(ref field, value); } = new(0);

    public AnswerSheetState CurrentAnswerSheetState { get; set => SetProperty(ref field, value); }

    /// <summary>每个选项的作答结果</summary>
    public IReadOnlyList<ChoiceOptionResult> OptionResults { get; set => SetProperty(ref field, value); } = [];

    /// <summary>答对的人数</summary>
    public int CorrectCount { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Same order as InitializeActiveInfo, and CorrectCount is also reset to 0.
    /// </summary>
    public void InitializeAnswerInfo(string questionUid, int onlineCount)
    {
        QuestionUid             = questionUid;
        Progress                = new StudentAnswerProgressViewModel(onlineCount);
        OptionResults           = [];
        CorrectCount            = 0;
        CurrentAnswerSheetState = AnswerSheetState.Answering;
    }
}

/// <summary>正在设置的选择题</summary>
public class AnswerSheetSettingViewModel : ViewModelBase
{
    /// <summary>
    /// The field starts at 0, so setting 4 counts as a change and builds options A to D.
    /// </summary>
    public AnswerSheetSettingViewModel() => OptionCount = 4;

    public bool IsErrorHintVisible { get; set => SetProperty(ref field, value); }

    /// <summary>选项个数，修改后重新生成选项</summary>
    public int OptionCount
    {
        get;
        set
        {
            // Options are rebuilt only on a real change. A rebuild makes new ChoiceOption objects,
            // which clears every IsCorrect tick.
            if (SetProperty(ref field, value))
            {
                // For example, a value of 3 gives A, B, C.
                Options = Enumerable.Range(0, value).Select(i => new ChoiceOption(((char)('A' + i)).ToString())).ToList();
            }
        }
    }

    public IReadOnlyList<ChoiceOption> Options { get; private set => SetProperty(ref field, value); } = [];

    /// <summary>选中的正确答案，如 "AC"</summary>
    public string CorrectAnswer => string.Concat(Options.Where(o => o.IsCorrect).Select(o => o.Letter));
}

public class ChoiceOption : ViewModelBase
{
    public ChoiceOption(string letter) => Letter = letter;

    public string Letter { get; }

    public bool IsCorrect { get; set => SetProperty(ref field, value); }
}

/// <summary>一个选项：选择人数、选择的学生、是否正确答案</summary>
public record ChoiceOptionResult(string Letter, int Count, IReadOnlyList<string> StudentNames, bool IsRight)
{
    /// <summary>
    /// Joins student names with "、" for display.
    /// </summary>
    public string Names => string.Join("、", StudentNames);
}
