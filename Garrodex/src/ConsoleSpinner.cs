using System;
using System.Threading;
using System.Threading.Tasks;

using Spectre.Console;

/// <summary>
/// Extension methods that draw a spinner on one console line while a task runs, then erase it.
/// </summary>
public static class ConsoleSpinner
{
    /// <summary>
    /// Starts the spinner and executes the action while the spinner is spinning with provided information.
    /// </summary>
    /// <param name="action">A <see cref="Task"/> action.</param>
    /// <param name="spinner">An instance of <see cref="Spinner"/>.</param>
    /// <param name="style">An instance of <see cref="Style"/>.</param>
    /// <param name="console">An instance of <see cref="IAnsiConsole"/>.</param>
    /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
    public static async Task StartAsync(
        this Task action, Spinner spinner, Style? style,
        IAnsiConsole? console)
    {
        // A null console or style falls back to the default console and plain style, so callers
        // may pass null for either.
        console ??= AnsiConsole.Console;
        style ??= Style.Plain;

        // Uses object as the result type, so the returned value is discarded unless the task is
        // actually a Task<object>.
        await console.ShowSpinnerAsync<object>(spinner, style, action);
    }

    /// <summary>
    /// Starts the spinner and executes the action while the spinner is spinning with provided information.
    /// </summary>
    /// <typeparam name="T">The result type.</typeparam>
    /// <param name="action">A <see cref="Task{T}"/> action that returns a value.</param>
    /// <param name="spinner">An instance of <see cref="Spinner"/>.</param>
    /// <param name="style">An instance of <see cref="Style"/>.</param>
    /// <param name="console">An instance of <see cref="IAnsiConsole"/>.</param>
    /// <returns>A <see cref="Task{T}"/> representing the asynchronous operation.</returns>
    public static async Task<T?> StartAsync<T>(
        this Task<T> action, Spinner spinner, Style? style,
        IAnsiConsole? console)
    {
        console ??= AnsiConsole.Console;
        style ??= Style.Plain;

        return await console.ShowSpinnerAsync<T>(spinner, style, action);
    }

    /// <summary>
    /// The spinner loop runs on its own task and stops once the token is cancelled after the action
    /// completes.
    /// </summary>
    private static async Task<T?> ShowSpinnerAsync<T>(
        this IAnsiConsole? console, Spinner spinner, Style? style, Task action)
    {
        console ??= AnsiConsole.Console;
        style ??= Style.Plain;

        // Index into spinner.Frames. The step below wraps it with modulo so it stays in range,
        // e.g. with 4 frames it goes 3 then 0.
        var current = 0;
        var cts = new CancellationTokenSource();

        var task = Task.Run(
            async () =>
            {
                while (!cts.Token.IsCancellationRequested)
                {
                    // The cursor is hidden only on interactive consoles. The finally block
                    // restores it under the same condition.
                    if (console.Profile.Capabilities.Interactive)
                    {
                        console.Cursor.Show(false);
                    }

                    // Render the spinner
                    var frame = spinner.Frames[current];
                    console.Write(new Text(frame, style));

                    console.Write(new ControlCode($"{LookupStrings.jl(-574872815)}{frame.Length}{LookupStrings.jl(-574872802)}"));

                    // Step the spinner
                    current = (current + 1) % spinner.Frames.Count;

                    // The delay observes the token, so cancellation ends the wait early instead of
                    // after a full interval.
                    await Task.Delay(spinner.Interval, cts.Token);
                }
            },
            cts.Token);

        try
        {
            if (action is Task<T> resultTask)
            {
                // If the action produces a T, that value is returned. Otherwise default is
                // returned.
                var workResult = await resultTask;

                // Set the cancellation token for the spinner to stop
                await cts.CancelAsync();
                try
                {
                    await task.ContinueWith(_ => { }, TaskContinuationOptions.OnlyOnCanceled);
                }
                catch (Exception)
                {
                }

                // Return the result from the function back
                return workResult;
            }

            // wait the action to finish
            await action;
            // Set the cancellation token for the spinner to stop
            await cts.CancelAsync();
            try
            {
                await task.ContinueWith(_ => { }, TaskContinuationOptions.OnlyOnCanceled);
            }
            catch (Exception)
            {
            }

            // The plain Task path has no result, so T gets its default.
            return default;
        }
        finally
        {
            // Stops the spinner loop first, even when the awaited action throws, so that it draws
            // no frame after the line is cleared below.
            await cts.CancelAsync();
            try
            {
                await task.ContinueWith(_ => { }, TaskContinuationOptions.OnlyOnCanceled);
            }
            catch (Exception)
            {
            }

            // Clear the line
            var stopFrame = spinner.Frames[current];
            // Overwrites the last drawn frame with the same number of spaces, then emits the same
            // control sequence as the loop.
            console.Write(new string(' ', stopFrame.Length));
            console.Write(new ControlCode($"{LookupStrings.jl(-574872815)}{stopFrame.Length}{LookupStrings.jl(-574872802)}"));
            if (console.Profile.Capabilities.Interactive)
            {
                console.Cursor.Show();
            }

        }
    }
}
