// Part of the VSS stand-in: what carries a requestor's events to a subscribed writer. A writer
// derives from VssWriter (as from the VSS writer base class) and subscribes; it then takes events
// on the socket <host folder>/vss/<writer name>.sock, one JSON request and reply per line. The
// requestor (Requestor/) sends them in the order of a backup or a restore.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;

namespace LORSAVIA.Vss
{
    public class VssEvent
    {
        public string Name { get; set; }
        public Guid SessionId { get; set; }
        public VssBackupType BackupType { get; set; }
        public bool ComponentsSelected { get; set; }
        public List<VssComponent> Components { get; set; } = new List<VssComponent>();
    }

    public class VssEventResult
    {
        public bool Succeeded { get; set; }
        public string Error { get; set; }
        public string Metadata { get; set; }
        public List<VssComponent> Components { get; set; }
    }

    /// <summary>The writer base: answers AreComponentsSelected and GetBackupType for the running session.</summary>
    public abstract class VssWriter : IVssWriter
    {
        private VssEvent _current = new VssEvent();

        public bool AreComponentsSelected() => _current.ComponentsSelected;

        public VssBackupType GetBackupType() => _current.BackupType;

        public abstract bool OnIdentify(IVssCreateWriterMetadata metadata);
        public abstract bool OnPrepareBackup(Guid sessionId, IVssWriterComponents writerComponents);
        public abstract bool OnPrepareSnapshot(Guid sessionId);
        public abstract bool OnFreeze(Guid sessionId);
        public abstract bool OnThaw(Guid sessionId);
        public abstract bool OnPostSnapshot(Guid sessionId, IVssWriterComponents writerComponents);
        public abstract bool OnBackupComplete(Guid sessionId, IVssWriterComponents writerComponents);
        public abstract void OnBackupShutdown(Guid sessionId);
        public abstract bool OnAbort(Guid sessionId);
        public abstract bool OnPreRestore(Guid sessionId, IVssWriterComponents writerComponents);
        public abstract bool OnPostRestore(Guid sessionId, IVssWriterComponents writerComponents);

        public static string SocketPath(string writerName)
        {
            var folder = Path.Combine(WindowsHost.HostFolder.Root, "vss");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, writerName + ".sock");
        }

        /// <summary>Takes the events of requestors on a background thread until the process ends.</summary>
        public void Subscribe(string writerName)
        {
            var path = SocketPath(writerName);
            File.Delete(path);
            var listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
            listener.Bind(new UnixDomainSocketEndPoint(path));
            listener.Listen(5);
            new Thread(() =>
            {
                while (true)
                {
                    using (var client = listener.Accept())
                    using (var stream = new NetworkStream(client))
                    using (var reader = new StreamReader(stream))
                    using (var writer = new StreamWriter(stream) { AutoFlush = true })
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                            writer.WriteLine(JsonSerializer.Serialize(Handle(JsonSerializer.Deserialize<VssEvent>(line))));
                    }
                }
            }) { IsBackground = true, Name = "VSS " + writerName }.Start();
        }

        private VssEventResult Handle(VssEvent vssEvent)
        {
            _current = vssEvent;
            var components = new VssWriterComponents { Components = vssEvent.Components };
            var metadata = new VssWriterMetadata();
            var result = new VssEventResult { Components = vssEvent.Components };
            try
            {
                var id = vssEvent.SessionId;
                switch (vssEvent.Name)
                {
                    case "Identify": result.Succeeded = OnIdentify(metadata); result.Metadata = metadata.GetAsXml(); break;
                    case "PrepareBackup": result.Succeeded = OnPrepareBackup(id, components); break;
                    case "PrepareSnapshot": result.Succeeded = OnPrepareSnapshot(id); break;
                    case "Freeze": result.Succeeded = OnFreeze(id); break;
                    case "Thaw": result.Succeeded = OnThaw(id); break;
                    case "PostSnapshot": result.Succeeded = OnPostSnapshot(id, components); break;
                    case "BackupComplete": result.Succeeded = OnBackupComplete(id, components); break;
                    case "BackupShutdown": OnBackupShutdown(id); result.Succeeded = true; break;
                    case "Abort": result.Succeeded = OnAbort(id); break;
                    case "PreRestore": result.Succeeded = OnPreRestore(id, components); break;
                    case "PostRestore": result.Succeeded = OnPostRestore(id, components); break;
                    default: throw new ArgumentException("unknown event " + vssEvent.Name);
                }
            }
            catch (Exception ex)
            {
                result.Error = ex.ToString();
            }
            return result;
        }
    }
}
