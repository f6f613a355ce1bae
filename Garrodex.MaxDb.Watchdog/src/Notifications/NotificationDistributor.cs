/*
 * Turns one watchdog event into a single payload stamped with this machine's name, then offers it
 * to each channel the provider lists, awaiting each send before trying the next. A named target
 * channel overrides the event-type filter; otherwise each channel decides through AcceptsEvent.
 * Each channel that is attempted yields one ChannelResult, and the overall outcome is derived from
 * those results.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Garrodex.MaxDb.Vss;
using Garrodex.MaxDb.Vss.IPC;
using Microsoft.Extensions.Logging;

namespace Garrodex.MaxDb.Watchdog.Notifications
{
    // Routes events to all matching channels: filters by the event types a channel accepts and
    // honors a specific target channel when one is named. Successes and failures roll up per call.
    internal class NotificationDistributor
    {
        private readonly INotificationChannelProvider _channelProvider;
        private readonly ILogger<NotificationDistributor> _logger;

        public NotificationDistributor(
            INotificationChannelProvider channelProvider,
            ILogger<NotificationDistributor> logger)
        {
            _channelProvider = channelProvider;
            _logger = logger;
        }

        public async Task<NotificationResult> ProcessEvent(
            NotificationEvent notificationEvent, CancellationToken cancellationToken)
        {
            // Built once and shared by every channel, so all sends carry the same host and event
            // object.
            var payload = new NotificationPayload
            {
                EventType = notificationEvent.EventType,
                Host = Environment.MachineName,
                Event = notificationEvent
            };

            var eventType = notificationEvent.EventType;
            var channelResults = new List<ChannelResult>();

            foreach (var channel in _channelProvider.Channels)
            {
                // When a target is named, only channels whose name matches it (ignoring case)
                // pass, and AcceptsEvent is not checked for them.
                if (!string.IsNullOrWhiteSpace(notificationEvent.TargetChannel)
                    && !channel.Name.Equals(notificationEvent.TargetChannel,
                        StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Without a target (null, empty or whitespace), the channel's own event-type
                // filter decides.
                if (string.IsNullOrWhiteSpace(notificationEvent.TargetChannel)
                    && !channel.AcceptsEvent(eventType))
                {
                    continue;
                }

                // A failure on one channel is logged and recorded, and the loop goes on to the
                // rest. Because every exception is caught, a cancellation during a send is also
                // recorded as a failed result and not thrown.
                try
                {
                    await channel.SendAsync(payload, cancellationToken);
                    _logger.LogInformation(
                        "Sent {Event} notification for {DbName} via {Channel}",
                        notificationEvent.EventType,
                        notificationEvent.DbName,
                        channel.Name);

                    channelResults.Add(new ChannelResult
                    {
                        Name = channel.Name,
                        Success = true
                    });
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex,
                        "Failed to send {Event} notification for {DbName} via {Channel}",
                        notificationEvent.EventType,
                        notificationEvent.DbName,
                        channel.Name);

                    channelResults.Add(new ChannelResult
                    {
                        Name = channel.Name,
                        Success = false,
                        Error = ex.Message
                    });
                }
            }

            // Success needs at least one attempted channel and no failures: no matching channels
            // gives false, and two successes plus one failure also gives false.
            return new NotificationResult
            {
                Success = channelResults.Count > 0
                          && channelResults.TrueForAll(r => r.Success),
                Channels = [.. channelResults]
            };
        }
    }
}
