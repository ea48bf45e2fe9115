namespace AlneRa.Blazor.Components.Account;

/// <summary>
/// Remembers, for the circuit or request, whether the login page has finished loading. The account
/// pages' loading spinner reports it when it removes itself.
/// </summary>
public class LoadingStateService
{
    public bool IsLoginPageLoaded { get; private set; }

    public void LoginPageLoaded() => IsLoginPageLoaded = true;
}
