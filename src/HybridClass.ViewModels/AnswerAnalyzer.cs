/*
 * Fills result properties on the answer-sheet and activity view models from the answers returned
 * when answering ends. Student ids are turned into names through the student list.
 */
using HybridClass.Models;

namespace HybridClass.UI;

/// <summary>把结束答题时后台返回的答案整理成结果</summary>
public static class AnswerAnalyzer
{
    /// <summary>选择题：每个选项的人数和学生（"AC" 同时计入 A 和 C），以及答对的人数</summary>
    public static void AnalyzeChoiceResults(List<StudentAnswer> answers, AnswerSheetViewModel answerSheet, StudentListViewModel studentList)
    {
        var correctAnswer = answerSheet.Setting.CorrectAnswer;
        answerSheet.OptionResults = answerSheet.Setting.Options.Select(option =>
        {
            // The match ignores case, so an answer "ac" counts for both A and C.
            var names = answers.Where(a => a.Answer.Contains(option.Letter, StringComparison.OrdinalIgnoreCase))
                               .Select(a => NameOf(a.StudentId, studentList))
                               .ToList();
            // IsRight is a case-sensitive check of the letter against CorrectAnswer.
            return new ChoiceOptionResult(option.Letter, names.Count, names, correctAnswer.Contains(option.Letter));
        }).ToList();
        // Counts the server's IsRight flags rather than comparing answers here.
        answerSheet.CorrectCount = answers.Count(a => a.IsRight);
    }

    /// <summary>配对活动：答对的学生，按提交顺序</summary>
    public static void AnalyzeMatchActivityResults(List<StudentAnswer> answers, ActivityViewModel activity, StudentListViewModel studentList)
    {
        activity.IsTimingActivity = false;
        // Ranks are in the order the answers arrived.
        activity.RankedStudents   = Rank(answers.Where(a => a.IsRight), studentList);
    }

    /// <summary>计时配对活动：答对的学生，按用时排名</summary>
    public static void AnalyzeTimingMatchActivityResults(List<StudentAnswer> answers, ActivityViewModel activity, StudentListViewModel studentList)
    {
        activity.IsTimingActivity = true;
        // OrderBy is stable, so students with equal durations keep their arrival order.
        activity.RankedStudents   = Rank(answers.Where(a => a.IsRight).OrderBy(a => a.Duration), studentList);
    }

    private static List<ActivityResult> Rank(IEnumerable<StudentAnswer> answers, StudentListViewModel studentList)
    {
        // Rank is the 1-based position. Duration is read as milliseconds, so 12500 shows as 12.5
        // s.
        return answers.Select((a, i) => new ActivityResult(i + 1, NameOf(a.StudentId, studentList), TimeSpan.FromMilliseconds(a.Duration)))
                      .ToList();
    }

    private static string NameOf(string uid, StudentListViewModel studentList)
    {
        // An id not found in the list is shown as the id itself.
        return studentList.Students.FirstOrDefault(s => s.Uid == uid)?.Name ?? uid;
    }
}
