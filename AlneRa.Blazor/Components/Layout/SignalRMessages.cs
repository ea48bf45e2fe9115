namespace AlneRa.Blazor.Components.Layout;

/// <summary>
/// Notifications sent to the user's circuit. MainLayout shows them at the bottom of the page while
/// there are any.
/// </summary>
public class SignalRMessages
{
    public List<string> Notifications { get; } = [];

    /// <summary>
    /// MainLayout renders this object as its text: the notifications, newest last.
    /// </summary>
    public override string ToString() => string.Join(Environment.NewLine, Notifications);
}
