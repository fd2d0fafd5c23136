using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace MCD200Report.ViewModel.Utils
{
    /// <summary>
    ///     Contains methods which will start and run tasks at the interval you specify.
    /// </summary>
    public static class PeriodicTaskFactory
    {
        /// <summary>
        ///     Starts the periodic task.
        /// </summary>
        /// <param name='action'>
        ///     Method to run on interval. Method should be in the form of MethodName() with no parameters. If you want to use
        ///     parameters in your action
        ///     method you should specify them at the task creation and pass a method with no parameters here.
        /// </param>
        /// <param name='intervalInMilliseconds'>
        ///     Interval in milliseconds. When -1 the action runs only once. When 0 the action will
        ///     run cycle after cycle without any gap.
        /// </param>
        /// <param name="delayInMilliseconds">
        ///     Delay in milliseconds before executing the first cycle of the specified action. Equals
        ///     <b>0</b> by default.
        /// </param>
        /// <param name='duration'>
        ///     Time in milliseconds. Duration after which the task should stop. -1 for infinite execution.
        /// </param>
        /// <param name='maxIterations'>
        ///     Maximum number of iterations. -1 for infinite execution.
        /// </param>
        /// <param name='synchronous'>
        ///     When <b>true</b> after each interval the factory will wait for the action to finish. When
        ///     <b>false</b> the factory
        ///     will spawn a new task for the specified action at every interval, no matter if the previous tasks finished or not.
        /// </param>
        /// <param name="cancelToken">Mechanism used for cancelling a task.</param>
        /// <param name="periodicTaskCreationOptions">Options used for starting a task explicitely.</param>
        /// <returns>Reference to the running task.</returns>
        public static Task Start(
            Action action,
            int intervalInMilliseconds = Timeout.Infinite,
            int delayInMilliseconds = 0,
            int duration = Timeout.Infinite,
            int maxIterations = -1,
            bool synchronous = false,
            CancellationToken cancelToken = new CancellationToken(),
            TaskCreationOptions periodicTaskCreationOptions = TaskCreationOptions.None)
        {
            // Created once per Start and never reset. It only runs while waiting for a synchronous
            // action or for the interval, so the initial delay never counts toward duration. In
            // asynchronous mode the action's own run time does not count either.
            var stopWatch = new Stopwatch();

            // action wrapper with cancellation support
            var wrapperAction = new Action(() =>
            {
                // Checked again inside each spawned task, so an action queued before cancellation
                // throws instead of running.
                CheckIfCancelled(cancelToken);
                action();
            });

            Action mainAction = () =>
                MainPeriodicTaskAction(
                    intervalInMilliseconds,
                    delayInMilliseconds,
                    duration,
                    maxIterations,
                    cancelToken,
                    stopWatch,
                    synchronous,
                    wrapperAction,
                    periodicTaskCreationOptions);

            // LongRunning because this loop blocks its thread with Sleep and waits for its whole
            // life. Passing cancelToken here means an already cancelled token keeps the loop from
            // starting at all.
            return Task.Factory.StartNew(
                mainAction, cancelToken, TaskCreationOptions.LongRunning, TaskScheduler.Current);
        }

        /// <summary>
        ///     Main periodic task action.
        /// </summary>
        /// <param name="intervalInMilliseconds">
        ///     Interval in milliseconds. When -1 the action runs only once. When 0 the action will
        ///     run cycle after cycle without any gap.
        /// </param>
        /// <param name="delayInMilliseconds">
        ///     Delay in milliseconds before executing the first cycle of the specified action. Equals
        ///     <b>0</b> by default.
        /// </param>
        /// <param name="duration">
        ///     Time in milliseconds. Duration after which the task should stop. -1 for infinite execution.
        /// </param>
        /// <param name="maxIterations">
        ///     Maximum number of iterations. -1 for infinite execution.
        /// </param>
        /// <param name="cancelToken">Mechanism used for cancelling a task.</param>
        /// <param name="stopWatch">Stopwatch used to follow up a duration of task execution.</param>
        /// <param name="synchronous">
        ///     When <b>true</b> the main action works synchronously, with respect to a periodic
        ///     task creation options. When the periodic task in question spawns new tasks, the main action waits until the
        ///     spawned task finishes. Otherwise, the main action runs asynchronously with the spawned task.
        /// </param>
        /// <param name="wrapperAction">
        ///     Wrapper action that encapsulates the cancellation support for a specified
        ///     <see cref="System.Action" />
        /// </param>
        /// <param name="periodicTaskCreationOptions">
        ///     Options used for starting a task explicitely.
        ///     <b>AttachedToParent</b> is always ON.
        /// </param>
        private static void MainPeriodicTaskAction(
            int intervalInMilliseconds,
            int delayInMilliseconds,
            int duration,
            int maxIterations,
            CancellationToken cancelToken,
            Stopwatch stopWatch,
            bool synchronous,
            Action wrapperAction,
            TaskCreationOptions periodicTaskCreationOptions)
        {
            // AttachedToParent makes the returned task complete only after every spawned action
            // task has finished, including those never waited for in asynchronous mode.
            TaskCreationOptions childTaskCreationOptions =
                TaskCreationOptions.AttachedToParent | periodicTaskCreationOptions;

            CheckIfCancelled(cancelToken);

            if (delayInMilliseconds > 0)
            {
                Thread.Sleep(delayInMilliseconds);
            }

            // Quick return if it's not need to execute the action.
            if (maxIterations == 0)
            {
                // 0 runs nothing. -1 and other negatives never satisfy the counter check below, so
                // they mean no limit.
                return;
            }

            int iterationCounter = 0;

            // The manual reset event serves as a timer.
            // ReSharper disable once InconsistentNaming
            using (var manualResetEvent = new ManualResetEventSlim(false))
            {
                // Repeats while duration is 0 or negative, or until the measured time reaches it.
                // The check comes only after an interval wait, so the last cycle can overrun.
                // Example: interval 1000, duration 3000, asynchronous: three waits, so three
                // actions start.
                do
                {
                    CheckIfCancelled(cancelToken);

                    Task periodicTask = Task.Factory.StartNew(
                        wrapperAction, cancelToken, childTaskCreationOptions, TaskScheduler.Current);

                    if (synchronous)
                    {
                        stopWatch.Start();

                        // A failing action does not end the loop; cancellation is noticed at the
                        // interval wait instead.
                        try
                        {
                            // Wait for completion.
                            periodicTask.Wait(cancelToken);
                        }
                        catch
                        {
                            // ignored
                        }

                        stopWatch.Stop();
                    }

                    // Break the loop immediately for this sort of interval.
                    if (intervalInMilliseconds == Timeout.Infinite)
                    {
                        // An interval of Timeout.Infinite (-1) gives exactly one run, before
                        // maxIterations or duration are consulted.
                        break;
                    }

                    iterationCounter++;

                    // Break the loop when reaching the maximum allowed number of iterations.
                    if (maxIterations > 0 && iterationCounter >= maxIterations)
                    {
                        break;
                    }

                    try
                    {
                        // The event is never set, so each wait lasts the full interval (0 returns
                        // at once). Cancellation during the wait throws OperationCanceledException
                        // and ends the task.
                        stopWatch.Start();

                        // Manual timer.
                        manualResetEvent.Wait(intervalInMilliseconds, cancelToken);

                        stopWatch.Stop();
                    }
                    finally
                    {
                        manualResetEvent.Reset();
                    }

                    CheckIfCancelled(cancelToken);
                }
                while (duration <= 0 || stopWatch.ElapsedMilliseconds < duration);
            }
        }

        /// <summary>
        ///     Checks the cancellation token.
        ///     <para>
        ///         Is used to wrap an action to have a possibility for the task cancellation
        ///     </para>
        /// </summary>
        private static void CheckIfCancelled(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
        }
    }
}
