/*
 * Holds an injected logger in a private field; the class has no other members.
 */
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;

[SupportedOSPlatform("windows")]
sealed class LoggedComponent(ILogger logger)
{
    private readonly ILogger logger = logger;
}
