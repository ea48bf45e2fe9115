// Stand-in: the site has no mail server, so this sender writes each account mail to the log
// instead of sending it.
using Microsoft.AspNetCore.Identity;
using AlneRa.DataAccess;

namespace AlneRa.Blazor.Components.Account;

public sealed class LoggingEmailSender(ILogger<LoggingEmailSender> logger) : IEmailSender<ApplicationUser>
{
    public Task SendConfirmationLinkAsync(ApplicationUser user, string email, string confirmationLink)
    {
        logger.LogInformation("Mail to {Email}: confirm your account at {Link}", email, confirmationLink);
        return Task.CompletedTask;
    }

    public Task SendPasswordResetLinkAsync(ApplicationUser user, string email, string resetLink)
    {
        logger.LogInformation("Mail to {Email}: reset your password at {Link}", email, resetLink);
        return Task.CompletedTask;
    }

    public Task SendPasswordResetCodeAsync(ApplicationUser user, string email, string resetCode)
    {
        logger.LogInformation("Mail to {Email}: your password reset code is {Code}", email, resetCode);
        return Task.CompletedTask;
    }
}
