/*
 * Message that asks the application to exit or to show its window.
 */
using System;

namespace Garrodex.Maxdb.Vss.LogViewer.Messages
{
    public enum ApplicationMessageType { Exit = 0, ShowWindow = 1 }

    public class ApplicationMessage
    {
        public ApplicationMessageType Type { get; set; }
    }
}
