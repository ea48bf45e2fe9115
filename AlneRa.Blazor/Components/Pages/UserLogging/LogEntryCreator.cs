/*
 * Holds a single settable Model of type LogEntry from Microsoft.IdentityModel.Abstractions.
 */
using System.ComponentModel.DataAnnotations;


namespace AlneRa.Blazor.Components.Pages.UserLogging
{
    public class LogEntryCreator
    {
        public Microsoft.IdentityModel.Abstractions.LogEntry Model { get; set; }


    }

}
