using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Timer = System.Timers.Timer;

namespace RalroTia.Logging;

/// <summary>
/// Equality rests only on the hash of UniqueName, so two commands with the same name, or with
/// colliding hashes, count as duplicates.
/// </summary>
internal class ThrottleCommand : IThrottleCommand
{
    public string UniqueName { get; }
    private readonly int _hash;
    private readonly Action _action;

    public ThrottleCommand(Action action)
    {
        _action = action ?? throw new ArgumentNullException(nameof(action));
        // Without an explicit name, lambdas share names only when they come from the same
        // compiler-generated method, so the method name decides which commands replace each other.
        UniqueName = action.Method.Name ?? "";
        _hash = UniqueName.GetHashCode();
    }

    public ThrottleCommand(Action action, string uniqueName)
    {
        _action = action ?? throw new ArgumentNullException(nameof(action));
        UniqueName = uniqueName ?? action.Method.Name ?? "";
        _hash = UniqueName.GetHashCode();
    }

    public void Execute()
    {
        _action();
    }

    public override int GetHashCode()
    {
        return _hash;
    }

    public override bool Equals(object obj)
    {
        return obj is ThrottleCommand cmd && GetHashCode().Equals(cmd.GetHashCode());
    }
}

/// <summary>
///     The ThrottleCommandManager class is a command manager used to schedule the execution of different commands at
///     a user defined interval (I.e.: every 10 ms).<br />  
///     As a result of its use, the application using it suffers from a limited control over the UI and the feedback given to the user.<br />
///     E.g; UI controls may feel unresponsive, but when the UI settles, the UI will show the
///     correct state(s) and the preset selected by the user when the UI interaction was initiated.
///     <h1>Usage:</h1>
///     <p>
///         1) Instantiate the manager, optionally passing the main/parent form (the one
///         where the action executions are taking place) as owner control<br />
///         2) Create a method in the calling class which is affecting the UI and pass the method as a parameter.<br />
///         3) Where commands are scheduled directly from UI events, wrap the scheduling block in
///         <c>BeginPending()</c>/<c>EndPending()</c> so all user input is coalesced and settles
///         before the burst fires — preventing the manager from executing intermediate values.
///     </p>
///     <h2>Initial example</h2>
///     <code>
///         void method1()
///         {
///             //Do what you want on the UI
///         }
/// 
///         private void parentFrm_Load(Object sender, EventArgs e)
///         {
///             throttleCommandManager = new ThrottleCommandManager(100, this);
///         }
/// 
///         private void doWhatYouWant()
///         {
///             throttleCommandManager.ExecuteCommand(() => method1());
///         }
///     </code>
/// </summary>
internal sealed class ThrottleCommandManager : IDisposable
{
    /// <summary>
    /// The timer ticks every 10 ms and only checks whether the interval has passed, so firing can
    /// lag the interval by up to about 10 ms.
    /// </summary>
    private const int MsAccuracy = 10; // ms
    private readonly ConcurrentQueue<IThrottleCommand> _commandsQueue;
    private readonly int _interval;
    private readonly Lazy<ITimer> _timer;
    private int _disposed;
    private int _isRunning;
    private int _pendingCounter;
    private DateTime _lastCommandTime;

    public int CommandsEnqueuedCount
    {
        get { return _commandsQueue?.Count ?? 0; }
    }

    /// <summary>
    ///     Initializes a ThrottleCommandManager instance<br />
    ///     The manager will be able to schedule the execution of some commands at a defined time interval.<br />
    ///     It is recommended to initialize this instance on the ui parent control, so the same input data
    ///     can be reused for all controls triggering the controls update(e.g.: parent form controlled by observables).
    /// </summary>
    /// <param name="interval">Specifies the time between commands execution</param>
    /// <param name="ownerControl">The ui element owner of the command manager instance. This parameter is optional</param>
    public ThrottleCommandManager(int interval, ISynchronizeInvoke ownerControl = null)
    {
        _interval = interval;
        _commandsQueue = new ConcurrentQueue<IThrottleCommand>();
        // The timer is created on first use, so a manager that never receives a command never
        // allocates one.
        _timer = new Lazy<ITimer>(() =>
        {
            SystemTimer timer = ownerControl != null ? new SystemTimer(ownerControl) : new SystemTimer();
            timer.Elapsed += TimerOnTick;
            timer.Interval = MsAccuracy;
            return timer;
        });
    }

    private void TimerOnTick(object sender, EventArgs eventArgs)
    {
        // While a batch is open the tick does nothing and the timer keeps running; EndPending
        // performs the flush.
        if (IsPending())
        {
            return;
        }

        if (CheckCommandInterval())
        {
            (sender as ITimer)?.Stop();

            ExecuteAllPendingCommands();
        }
    }

    private void StartIfNotRunning()
    {
        // Only the caller that flips 0 to 1 starts the timer; the interval is measured from that
        // first command, not from later ones.
        if (Interlocked.CompareExchange(ref _isRunning, 1, 0) == 0)
        {
            SetLastCommandTime();
            _timer?.Value?.Start();
        }
    }

    private void SetLastCommandTime()
    {
        _lastCommandTime = DateTime.UtcNow;
    }

    private bool CheckCommandInterval()
    {
        return (DateTime.UtcNow - _lastCommandTime).TotalMilliseconds >= _interval;
    }

    public bool IsPending()
    {
        return _pendingCounter > 0;
    }

    /// <summary>
    ///     Marks the beginning of a batch of commands that should be coalesced before execution.
    ///     While pending, commands accumulate in the underlying queue and are not fired regardless of time elapsed.
    ///     Call <see cref="EndPending"/> when the batch is complete -- that call flushes immediately, bypassing
    ///     the interval check, so settled state is always delivered without waiting for the next tick.
    /// </summary>
    public void BeginPending()
    {
        Interlocked.Increment(ref _pendingCounter);
    }

    /// <summary>
    ///     Marks the end of a batch of commands. When the outermost <see cref="BeginPending"/>
    ///     is balanced by a matching call here, all queued commands are flushed immediately.
    /// </summary>
    public void EndPending()
    {
        // Only the call that brings the counter from 1 to 0 flushes; nested batches flush once, at
        // the outermost end.
        var remaining = Interlocked.Decrement(ref _pendingCounter);
        // An unbalanced EndPending would leave -1 and make IsPending false forever afterward; this
        // resets it to 0.
        Interlocked.CompareExchange(ref _pendingCounter, 0, -1); // clamp to 0 in case of pathological use
        if (remaining == 0)
        {
            ExecuteAllPendingCommands();
        }
    }

    private void ExecuteAllPendingCommands()
    {
        try
        {
            if (CommandsEnqueuedCount == 0)
            {
                return;
            }

            IReadOnlyList<IThrottleCommand> commands = TakeCommandsForExecution();
            if (commands.Count == 0)
            {
                return;
            }

            foreach (IThrottleCommand command in commands)
            {
                command.Execute();
            }
        }
        finally
        {
            // Cleared even when a command throws, so later commands can start the timer again; the
            // exception still reaches the caller.
            Interlocked.CompareExchange(ref _isRunning, 0, 1);
            SetLastCommandTime();
            // Commands queued while this batch ran would otherwise wait for another command to arrive.
            if (!_commandsQueue.IsEmpty && !IsPending())
            {
                StartIfNotRunning();
            }
        }
    }

    /// <summary>
    ///     Returns the list of commands that will be executed.
    ///     It removed all duplicated commands and returns the commands in the same order are they were queued
    /// </summary>
    /// <returns>
    ///     A list of commands
    /// </returns>
    public IReadOnlyList<IThrottleCommand> TakeCommandsForExecution()
    {
        // Drains whatever is queued at this moment; commands enqueued during the loop wait for the
        // next run.
        List<IThrottleCommand> commands = [];
        while (_commandsQueue.TryDequeue(out IThrottleCommand command))
        {
            commands.Add(command);
        }

        // newest first, so that the latest of each duplicated command is kept
        commands.Reverse();

        List<IThrottleCommand> reducedTasks = [];
        // Distinct keeps the first occurrence, which after reversing is the newest; reversing
        // again restores queue order. Example: queue A1, B, A2 yields B, A2.
        reducedTasks.AddRange(commands.Distinct().Reverse());

        return reducedTasks;
    }

    public bool ContainsCommandWithName(string uniqueName)
    {
        return _commandsQueue.ToArray().Any(c => c.UniqueName == uniqueName);
    }

    /// <summary>
    ///     Will enqueue the command to be executed
    /// </summary>
    /// <param name="action"></param>
    public void ExecuteCommand(Action action)
    {
        ExecuteCommand(new ThrottleCommand(action));
    }

    /// <summary>
    ///     Will enqueue the command to be executed
    /// </summary>
    /// <param name="action"></param>
    public void ExecuteCommand(Action action, string uniqueName)
    {
        ExecuteCommand(new ThrottleCommand(action, uniqueName));
    }

    /// <summary>
    /// The name is the method name of action, so calls with different arguments coalesce and only
    /// the last argument is used.
    /// </summary>
    public void ExecuteCommand<T>(Action<T> action, T arg)
    {
        ExecuteCommand(new ThrottleCommand(() => action(arg), action.Method.Name ?? ""));
    }

    /// <summary>
    ///     Will enqueue the command to be executed
    /// </summary>
    /// <param name="command"></param>
    public void ExecuteCommand(IThrottleCommand command)
    {
        _commandsQueue.Enqueue(command);

        // During a batch the command is only queued; EndPending executes it.
        if (!IsPending())
        {
            StartIfNotRunning();
        }
    }

    /// <summary>
    ///     Removes all commands that haven't been executed yet
    /// </summary>
    private void RemoveAllPendingCommands()
    {
        // Resets the batch counter too, so a disposed manager is never left reporting pending.
        _pendingCounter = 0;
        while (_commandsQueue.TryDequeue(out IThrottleCommand _))
        {
        }
    }

    public void Dispose()
    {
        // Makes Dispose idempotent across threads.
        if (Interlocked.CompareExchange(ref _disposed, 1, 0) != 0)
        {
            return;
        }

        RemoveAllPendingCommands();
        // Touching Value here creates the timer if it was never used, only to dispose it.
        _timer?.Value?.Dispose();
    }

    internal interface ITimer
    {
        void Start();
        void Stop();
        void Dispose();
    }

    internal class SystemTimer : Timer, ITimer
    {
        public SystemTimer()
        {
        }

        public SystemTimer(ISynchronizeInvoke ownerControl)
        {
            // With a synchronizing object set, Elapsed is marshalled to that object's thread
            // instead of the thread pool.
            SynchronizingObject = ownerControl;
        }

        void ITimer.Start()
        {
            Start();
        }

        void ITimer.Stop()
        {
            Stop();
        }
    }
}
