/*
 * Keeps the roster shown in the live room and the queue of stage requests. Updates may come from
 * other threads, so each change to these lists goes through RunOnOwnerThread, and
 * StudentListViewModel recounts OnlineCount inside the same action, so the count never lags the
 * list. Students are matched by Uid, and the per-student setters ignore a uid that is not listed.
 */
using System.Collections.ObjectModel;
using HybridClass.Models;

namespace HybridClass.UI;

public class StudentViewModel : ViewModelBase
{
    public StudentViewModel(string uid, string name)
    {
        Uid  = uid;
        Name = name;
    }

    /// <summary>
    /// Fixed at construction because it is the key that Find and the stage queue match on.
    /// </summary>
    public string Uid { get; }

    public string Name { get; set => SetProperty(ref field, value); }

    public bool IsOnline { get; set => SetProperty(ref field, value); }

    /// <summary>已上台</summary>
    public bool IsInInteraction { get; set => SetProperty(ref field, value); }

    /// <summary>上台或下台进行中</summary>
    public bool IsInteractionConnecting { get; set => SetProperty(ref field, value); }

    public double MicrophonePeek { get; set => SetProperty(ref field, value); }

    public MicrophoneState MicrophoneState { get; set => SetProperty(ref field, value); }

    public bool ChatMuted { get; set => SetProperty(ref field, value); }

    public int MedalCount { get; set => SetProperty(ref field, value); }
}

public class StudentListViewModel : ViewModelBase
{
    public ObservableCollection<StudentViewModel> Students { get; } = new();

    public int OnlineCount { get; private set => SetProperty(ref field, value); }

    public ObservableCollection<string> ToastMessages { get; } = new();

    /// <summary>
    /// Goes through the same merge, so adding a student who is already listed only marks them
    /// online.
    /// </summary>
    public void AddStudent(OnlineStudent student) => UpdateStudentList(new List<OnlineStudent> { student });

    /// <summary>加入列表中新的学生，已有的学生标记为在线；分页的结果逐页合并</summary>
    public Task UpdateStudentList(List<OnlineStudent> students) => Update(() =>
    {
        foreach (OnlineStudent student in students)
        {
            StudentViewModel? existing = Find(student.Uid);
            // An existing entry keeps its name and only turns online, so a uid repeated in the
            // input never adds a second row.
            if (existing == null)
            {
                Students.Add(new StudentViewModel(student.Uid, student.Name) { IsOnline = true });
            }
            else
            {
                existing.IsOnline = true;
            }
        }
    });

    /// <summary>
    /// A null or unknown uid finds no student: nothing changes, but OnlineCount is still recounted.
    /// </summary>
    public void StudentOnLine(string? uid) => Update(() => Set(uid, s => s.IsOnline = true));

    public void StudentOffLine(string? uid) => Update(() => Set(uid, s => s.IsOnline = false));

    public void StudentUpStage(string uid) => Update(() => Set(uid, s => s.IsInInteraction = true));

    public void StudentDownStage(string uid) => Update(() => Set(uid, s => s.IsInInteraction = false));

    /// <summary>
    /// Removes by reference; a student who is not in the list leaves it unchanged.
    /// </summary>
    public void RemoveStudent(StudentViewModel student) => Update(() => Students.Remove(student));

    private StudentViewModel? Find(string? uid) => Students.FirstOrDefault(s => s.Uid == uid);

    private void Set(string? uid, Action<StudentViewModel> change)
    {
        StudentViewModel? student = Find(uid);
        if (student != null) change(student);
    }

    private Task Update(Action change) => RunOnOwnerThread(() =>
    {
        change();
        // Recounted from scratch rather than adjusted, so with three students of whom two are
        // online it is 2 after any change.
        OnlineCount = Students.Count(s => s.IsOnline);
    });
}

public class UpStageViewModel : ViewModelBase
{
    public bool EnabledUpStage { get; set => SetProperty(ref field, value); } = true;

    /// <summary>等待处理的上台申请</summary>
    public ObservableCollection<UpStageInfo> UpStageInfos { get; } = new();

    public void AddUpStageInfo(UpStageInfo info) => RunOnOwnerThread(() =>
    {
        // Keeps at most one pending request per student: a second request from the same uid is
        // dropped.
        if (UpStageInfos.All(i => i.Student.Uid != info.Student.Uid)) UpStageInfos.Add(info);
    });

    public void RemoveUpStageInfo(string uid) => RunOnOwnerThread(() =>
    {
        // Only the first match is removed, which is enough because AddUpStageInfo never stores two
        // for one uid.
        UpStageInfo? info = UpStageInfos.FirstOrDefault(i => i.Student.Uid == uid);
        if (info != null) UpStageInfos.Remove(info);
    });
}

/// <summary>一个学生的上台申请</summary>
public class UpStageInfo
{
    public UpStageInfo(StudentViewModel student) => Student = student;

    public StudentViewModel Student { get; }
}
