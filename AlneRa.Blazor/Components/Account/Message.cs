namespace AlneRa.Blazor.Components.Account;

/// <summary>
/// A message shown to the user after an account step.
/// </summary>
public abstract record Message(string Text);

/// <summary>
/// A failure the user can act on, such as missing sign-in information.
/// </summary>
public sealed record UserError(string Text) : Message(Text);

/// <summary>
/// A failure reported by Identity, such as a refused user name.
/// </summary>
public sealed record Error(string Text) : Message(Text);
