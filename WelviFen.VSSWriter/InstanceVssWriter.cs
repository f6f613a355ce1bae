/*
 * Turns VSS writer callbacks into commands. Each event override builds a command object carrying
 * its session id, metadata or components, and passes it to one generic dispatcher. The dispatcher
 * sets the writer on the command and resolves the matching handler from the injected container, so
 * handlers reach this writer and its instance name through the command. InstanceName stays null
 * until Initialize is called.
 */
using System;
using LORSAVIA.Vss;
using SimpleInjector;

namespace LORSAVIA.MaxDb.Vss.Writer
{
    /// <summary>
    /// The MaxDB VSS Instance Writer: turns each VSS event into its command and hands it to the
    /// command handler from the container; an event without a handler has nothing to do.
    /// </summary>
    internal class InstanceVssWriter : VssWriter, IInstanceVssWriter
    {
        private readonly Container _container;

        public InstanceVssWriter(Container container)
        {
            _container = container;
        }

        public string InstanceName { get; private set; }

        public void Initialize(string instanceName)
        {
            InstanceName = instanceName;
        }

        public override bool OnIdentify(IVssCreateWriterMetadata metadata) => Handle(new IdentifyCommand { Metadata = metadata });

        public override bool OnPrepareBackup(Guid sessionId, IVssWriterComponents writerComponents) => Handle(new PrepareBackupCommand { SessionId = sessionId, WriterComponents = writerComponents });

        public override bool OnPrepareSnapshot(Guid sessionId) => Handle(new PrepareSnapshotCommand { SessionId = sessionId });

        public override bool OnFreeze(Guid sessionId) => Handle(new FreezeCommand { SessionId = sessionId });

        public override bool OnThaw(Guid sessionId) => Handle(new ThawCommand { SessionId = sessionId });

        public override bool OnPostSnapshot(Guid sessionId, IVssWriterComponents writerComponents) => Handle(new PostSnapshotCommand { SessionId = sessionId, WriterComponents = writerComponents });

        public override bool OnBackupComplete(Guid sessionId, IVssWriterComponents writerComponents) => Handle(new BackupCompleteCommand { SessionId = sessionId, WriterComponents = writerComponents });

        public override void OnBackupShutdown(Guid sessionId) => Handle(new BackupShutdownCommand { SessionId = sessionId });

        public override bool OnAbort(Guid sessionId) => Handle(new AbortSessionCommand { SessionId = sessionId });

        public override bool OnPreRestore(Guid sessionId, IVssWriterComponents writerComponents) => Handle(new PreRestoreCommand { SessionId = sessionId, WriterComponents = writerComponents });

        public override bool OnPostRestore(Guid sessionId, IVssWriterComponents writerComponents) => Handle(new PostRestoreCommand { SessionId = sessionId, WriterComponents = writerComponents });

        /// <summary>
        /// Not a VSS override and returns nothing. A null metadata path is passed on unchanged in
        /// the command.
        /// </summary>
        public void OnUnmanagedRestore(string metadataPath = null) => Handle(new UnmanagedRestoreCommand { MetadataPath = metadataPath });

        private bool Handle<TCommand>(TCommand command) where TCommand : WriterCommand
        {
            // Set before dispatch so the handler can reach this writer and its InstanceName.
            command.Writer = this;
            // GetRegistration yields null for a command type with no registered handler, and the
            // null-conditional calls then skip the dispatch.
            var registration = _container.GetRegistration(typeof(ICommandHandler<TCommand>));
            ((ICommandHandler<TCommand>)registration?.GetInstance())?.Handle(command);
            // True is returned whether or not a handler ran. An exception from a handler
            // propagates instead of turning into false.
            return true;
        }
    }
}
