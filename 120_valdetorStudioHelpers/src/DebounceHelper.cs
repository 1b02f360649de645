/// <summary>
/// Each call cancels the pending action, so only the last action runs, after the interval passes
/// undisturbed.
/// </summary>
public class DebounceHelper
{
    // Interval to delay for
    private readonly TimeSpan _debounceInterval;
    private Timer? _timer;

    public DebounceHelper(TimeSpan debounceInterval)
    {
        _debounceInterval = debounceInterval;
    }

    public void Debounce(Action action)
    {
        // Reset the timer if exists
        _timer?.Dispose();

        // set the timer callback
        _timer = new Timer(
            _ => action(),
            null,
            _debounceInterval,
            Timeout.InfiniteTimeSpan); //Timeout.InfiniteTimeSpan means do not repeat
    }
}
