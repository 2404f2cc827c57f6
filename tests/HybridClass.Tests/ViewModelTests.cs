/*
 * Unit tests for the client's view models and static managers: student list merging and online
 * counts, chat ordering, microphone state, stage requests, the interaction timeout checker, answer
 * analysis and the live-time ticker. Several of these keep static state: the UI context in
 * ViewModelBase, InteractionManager's timeout and error action, and LiveTimeManager's intervals.
 * The assembly-wide attribute below stops tests from touching that state concurrently. One test
 * checks that a change made on another thread is posted to the context captured by
 * ViewModelBase.UseCurrentContext and applied only when that context runs it.
 */
using HybridClass.Models;
using HybridClass.UI;

// A view model's changes go to one UI context that a test may set: no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HybridClass.Tests.ViewModels;

public class StudentListViewModelTests
{
    /// <summary>
    /// Each student gets a distinct uid and a name built from it.
    /// </summary>
    private static OnlineStudent Student(string uid) => new() { Uid = uid, Name = "学生" + uid };

    [Fact]
    public async Task UpdateStudentList_MergesPagesAndCountsOnlineStudents()
    {
        var list = new StudentListViewModel();

        // Two pages are merged in order. Marking student 2 offline keeps it in the list but drops
        // the count from 3 to 2, and bringing it back online raises the count to 3 again.
        await list.UpdateStudentList(new List<OnlineStudent> { Student("1"), Student("2") });
        await list.UpdateStudentList(new List<OnlineStudent> { Student("3") });
        list.StudentOffLine("2");

        Assert.Equal(new[] { "1", "2", "3" }, list.Students.Select(s => s.Uid));
        Assert.Equal(2, list.OnlineCount);
        Assert.False(list.Students[1].IsOnline);

        list.StudentOnLine("2");
        Assert.Equal(3, list.OnlineCount);
    }

    [Fact]
    public void AddStudent_ReturningStudentIsMarkedOnlineNotAddedTwice()
    {
        var list = new StudentListViewModel();
        list.AddStudent(Student("1"));
        list.StudentOffLine("1");

        // Re-adding a known uid flips the existing entry back online instead of adding a second
        // one, so the count stays 1.
        list.AddStudent(Student("1"));

        StudentViewModel student = Assert.Single(list.Students);
        Assert.True(student.IsOnline);
        Assert.Equal(1, list.OnlineCount);
    }

    [Fact]
    public void StageAndRemoval_UpdateFlagsAndCount()
    {
        var list = new StudentListViewModel();
        list.AddStudent(Student("1"));
        list.AddStudent(Student("2"));
        // The reference is held so the stage flags can be checked on the same object that
        // StudentUpStage and StudentDownStage change.
        StudentViewModel first = list.Students[0];

        list.StudentUpStage("1");
        Assert.True(first.IsInInteraction);
        list.StudentDownStage("1");
        Assert.False(first.IsInInteraction);

        list.RemoveStudent(first);
        Assert.Equal("2", Assert.Single(list.Students).Uid);
        Assert.Equal(1, list.OnlineCount);
    }

    [Fact]
    public void AddStudent_FromAnotherThread_IsPostedToTheContextTheMainWindowHandedOver()
    {
        // Built before the context exists. The later UseCurrentContext call still decides where
        // this instance posts, so the context is not fixed when the object is created.
        var list = new StudentListViewModel(); // as the Apps build it: before WPF's context is in place
        var context = new QueueContext();
        SynchronizationContext? previous = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(context);
        try
        {
            ViewModelBase.UseCurrentContext(); // as the main windows do
            var imThread = new Thread(() => list.AddStudent(Student("1")));
            imThread.Start();
            // Join makes sure AddStudent has returned. The list is still empty because the change
            // was only posted to the context.
            imThread.Join();
            Assert.Empty(list.Students);

            // Runs the queued change on the test thread, and only then does the student appear.
            context.RunAll();
            Assert.Single(list.Students);
        }
        finally
        {
            // Capturing a null context first means later tests change lists in place. The thread's
            // earlier context is restored afterwards.
            SynchronizationContext.SetSynchronizationContext(null); // no context: later tests change the lists in place
            ViewModelBase.UseCurrentContext();
            SynchronizationContext.SetSynchronizationContext(previous);
        }
    }

    /// <summary>
    /// Queues posted callbacks instead of running them, so the test decides when they run.
    /// </summary>
    private class QueueContext : SynchronizationContext
    {
        private readonly Queue<(SendOrPostCallback, object?)> _queue = new();

        public override void Post(SendOrPostCallback d, object? state)
        {
            // Post is called from the other thread, so the queue is locked.
            lock (_queue) _queue.Enqueue((d, state));
        }

        public void RunAll()
        {
            while (true)
            {
                (SendOrPostCallback callback, object? state) item;
                lock (_queue)
                {
                    // Only the dequeue is done under the lock, and the callback runs outside it.
                    // The loop also picks up anything a callback posts, and it returns once the
                    // queue is empty.
                    if (!_queue.TryDequeue(out item)) return;
                }

                item.callback(item.state);
            }
        }
    }
}

public class ChatViewModelTests
{
    [Fact]
    public void ChatMessages_StayInTimeOrderAndEachMessageOnce()
    {
        var chat = new ChatViewModel();
        // The messages are added out of time order, and m1 is added twice. The list ends up as m1,
        // m2, m3 by timestamps 100, 200 and 300 with one m1. Both mute notices are kept after
        // them, each with an empty id.
        chat.ChatMessages.Add(new ChatMessage("s1", "m3", "新消息", 300));
        chat.ChatMessages.Add(new ChatMessage("s1", "m1", "更早的消息", 100));
        chat.ChatMessages.Add(new ChatMessage("s2", "m2", "中间的消息", 200));
        chat.ChatMessages.Add(new ChatMessage("s1", "m1", "更早的消息", 100));
        chat.ChatMessages.Add(new MuteChatMessage(false));
        chat.ChatMessages.Add(new MuteChatMessage(true));

        Assert.Equal(new[] { "m1", "m2", "m3", "", "" }, chat.ChatMessages.Select(m => m.MessageId));
    }
}

public class DeviceViewModelTests
{
    [Fact]
    public void MicrophoneState_DisconnectedWithoutMicrophone_OnWhenOneComesBack()
    {
        // Switching from Muted to another device keeps Muted, and clearing the device gives
        // Disconnected. Setting a device again from Disconnected gives On, not the earlier Muted.
        var builtIn = new LiveDeviceItem { Pid = "mic-0" };
        var devices = new DeviceViewModel { CurrentMicrophone = builtIn, CurrentMicrophoneState = MicrophoneState.Muted };

        devices.CurrentMicrophone = new LiveDeviceItem { Pid = "mic-1" };
        Assert.Equal(MicrophoneState.Muted, devices.CurrentMicrophoneState);
        devices.CurrentMicrophone = null;
        Assert.Equal(MicrophoneState.Disconnected, devices.CurrentMicrophoneState);
        devices.CurrentMicrophone = builtIn;
        Assert.Equal(MicrophoneState.On, devices.CurrentMicrophoneState);
    }
}

public class UpStageViewModelTests
{
    [Fact]
    public void UpStageRequests_OnePerStudent_RemovedByUid()
    {
        var upStage = new UpStageViewModel();
        var a = new StudentViewModel("a", "甲");
        var b = new StudentViewModel("b", "乙");

        // A second request for the same student is ignored, and the first-added order is kept.
        upStage.AddUpStageInfo(new UpStageInfo(a));
        upStage.AddUpStageInfo(new UpStageInfo(a));
        upStage.AddUpStageInfo(new UpStageInfo(b));
        Assert.Equal(new[] { "a", "b" }, upStage.UpStageInfos.Select(i => i.Student.Uid));

        upStage.RemoveUpStageInfo("a");
        Assert.Equal("b", Assert.Single(upStage.UpStageInfos).Student.Uid);
    }
}

public class InteractionManagerTests
{
    /// <summary>
    /// The error action may run off the test thread, so every read and write of this list is
    /// locked.
    /// </summary>
    private readonly List<string> _timedOut = new();

    public InteractionManagerTests()
    {
        // xUnit builds a new instance for each test, so this static 30 ms timeout and the error
        // action are set again before every test.
        InteractionManager.InteractingTimeout = TimeSpan.FromMilliseconds(30);
        InteractionManager.RegisterErrorAction(s =>
        {
            lock (_timedOut) _timedOut.Add(s.Uid);
        });
    }

    private bool TimedOut(string uid)
    {
        lock (_timedOut) return _timedOut.Contains(uid);
    }

    [Fact]
    public async Task Checker_WithoutVideo_EndsInErrorAction()
    {
        InteractionManager.StartInteratingChecker(new StudentViewModel("late", "迟"));

        // Polls up to 50 times at 10 ms, about half a second, which is well past the 30 ms
        // timeout.
        for (var i = 0; i < 50 && !TimedOut("late"); i++) await Task.Delay(10);
        Assert.True(TimedOut("late"));
    }

    [Fact]
    public async Task Checker_VideoArrived_NoErrorAndStudentOnStage()
    {
        InteractionManager.StartInteratingChecker(new StudentViewModel("video", "视"));
        // The video is reported before the timeout, so no error follows. The id can be removed
        // only once: the first removal returns true and the second returns false.
        InteractionManager.AddInteractiveId("video");

        await Task.Delay(80);
        Assert.False(TimedOut("video"));
        Assert.True(InteractionManager.RemoveInteractiveId("video"));
        Assert.False(InteractionManager.RemoveInteractiveId("video"));
    }

    [Fact]
    public async Task Checker_Stopped_NoError()
    {
        InteractionManager.StartInteratingChecker(new StudentViewModel("stopped", "停"));
        InteractionManager.StopInteratingChecker("stopped");

        await Task.Delay(80);
        Assert.False(TimedOut("stopped"));
    }
}

public class AnswerAnalyzerTests
{
    private static StudentListViewModel StudentList()
    {
        var list = new StudentListViewModel();
        list.UpdateStudentList(new List<OnlineStudent>
        {
            new() { Uid = "1", Name = "甲" },
            new() { Uid = "2", Name = "乙" },
            new() { Uid = "3", Name = "丙" },
        });
        return list;
    }

    private static StudentAnswer Answer(string uid, string answer, bool right, long duration = 0) =>
        new() { StudentId = uid, Answer = answer, IsRight = right, Duration = duration };

    [Fact]
    public void AnalyzeChoiceResults_CountsEachChosenOptionAndRightAnswers()
    {
        var sheet = new AnswerSheetViewModel();
        // Options A and C are correct. Counts come from the answer letters: A is chosen by 1 and
        // 2, B by 3, C by 1 and 9, and D by no one. Uid 9 is not in the list, so its uid stands in
        // for a name. CorrectCount follows the IsRight flags and is 1.
        sheet.Setting.Options[0].IsCorrect = true;
        sheet.Setting.Options[2].IsCorrect = true;
        var answers = new List<StudentAnswer>
        {
            Answer("1", "AC", true),
            Answer("2", "A", false),
            Answer("3", "B", false),
            Answer("9", "C", false),
        };

        AnswerAnalyzer.AnalyzeChoiceResults(answers, sheet, StudentList());

        Assert.Equal(new[] { "A", "B", "C", "D" }, sheet.OptionResults.Select(r => r.Letter));
        Assert.Equal(new[] { 2, 1, 2, 0 }, sheet.OptionResults.Select(r => r.Count));
        Assert.Equal(new[] { true, false, true, false }, sheet.OptionResults.Select(r => r.IsRight));
        Assert.Equal(new[] { "甲", "9" }, sheet.OptionResults[2].StudentNames);
        Assert.Equal(1, sheet.CorrectCount);
    }

    [Fact]
    public void AnalyzeMatchActivityResults_RightStudentsInAnswerOrder()
    {
        var activity = new ActivityViewModel();
        // Only right answers are kept, in the order they were given, so durations do not matter
        // here and the result is 乙 then 丙.
        var answers = new List<StudentAnswer> { Answer("2", "", true, 5000), Answer("1", "", false), Answer("3", "", true, 3000) };

        AnswerAnalyzer.AnalyzeMatchActivityResults(answers, activity, StudentList());

        Assert.Equal(new[] { "乙", "丙" }, activity.RankedStudents.Select(r => r.Name));
    }

    [Fact]
    public void AnalyzeTimingMatchActivityResults_RankedByDuration()
    {
        var activity = new ActivityViewModel();
        // Right answers are ranked by shortest duration: 丙 at 3000 ms is rank 1 and 乙 at 5000 ms
        // is rank 2. Student 1 is left out despite the shortest time, and 3000 ms becomes a
        // 3-second TimeSpan.
        var answers = new List<StudentAnswer> { Answer("2", "", true, 5000), Answer("1", "", false, 1000), Answer("3", "", true, 3000) };

        AnswerAnalyzer.AnalyzeTimingMatchActivityResults(answers, activity, StudentList());

        Assert.Equal(new[] { "丙", "乙" }, activity.RankedStudents.Select(r => r.Name));
        Assert.Equal(new[] { 1, 2 }, activity.RankedStudents.Select(r => r.Rank));
        Assert.Equal(TimeSpan.FromSeconds(3), activity.RankedStudents[0].Duration);
    }
}

public class LiveTimeManagerTests
{
    [Fact]
    public async Task LiveTime_ReachingItsMark_ShowsForceEndHint_UntilReleased()
    {
        var viewModel = new LiveViewModel();
        TimeSpan? liveTimeAtHint = null;
        // The ??= operator keeps the live time seen at the first property change, which is when
        // the hint appears.
        viewModel.EndCourseViewModel.PropertyChanged += (_, _) => liveTimeAtHint ??= viewModel.StatisticInfo.LiveTime;
        // A 10 ms tick with a 3-second mark lets the loop below wait at most about a second of
        // wall time for the hint.
        LiveTimeManager.TickInterval = TimeSpan.FromMilliseconds(10);
        LiveTimeManager.ShowForceEndCourseTime = TimeSpan.FromSeconds(3);

        LiveTimeManager.Initialize(viewModel);
        for (var i = 0; i < 100 && !viewModel.EndCourseViewModel.IsForceEndCourseHintVisible; i++) await Task.Delay(10);
        // After Release, the live time no longer advances: it stays the same over the next 50 ms.
        LiveTimeManager.Release();

        Assert.True(viewModel.EndCourseViewModel.IsForceEndCourseHintVisible);
        Assert.Equal(TimeSpan.FromSeconds(3), liveTimeAtHint);
        TimeSpan stopped = viewModel.StatisticInfo.LiveTime;
        await Task.Delay(50);
        Assert.Equal(stopped, viewModel.StatisticInfo.LiveTime);
    }
}
