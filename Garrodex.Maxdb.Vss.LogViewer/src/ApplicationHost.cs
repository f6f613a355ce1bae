/*
 * Sets up the WPF application at startup. It sets the UI language to the current culture and
 * subscribes to application messages, which shut the app down or create and show the main window
 * on the UI thread. It then starts the timer service and asks for the window to be shown. If the
 * command line gives a database, log type and session id, it loads that session, watches it and
 * announces it as the current session. App must be set before any message is handled, because the
 * handlers use it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using Garrodex.Maxdb.Vss.LogViewer.Messages;
using Garrodex.Maxdb.Vss.LogViewer.Model;
using Garrodex.Maxdb.Vss.LogViewer.Services;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using SimpleInjector;
using Garrodex.MaxDb.Vss.Session.Logging;

namespace Garrodex.Maxdb.Vss.LogViewer
{
    public class ApplicationHost
    {
        private readonly IMessenger _messenger;

        private readonly Container _container;

        public App App { private get; set; }

        public ApplicationHost(Container container, IMessenger messenger)
        {
            _container = container;
            _messenger = messenger;
        }

       public void Startup()
        {

            // workaround to fix language issues
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(
                    XmlLanguage.GetLanguage(
                        CultureInfo.CurrentCulture.IetfLanguageTag)));
            _messenger.Register<ApplicationMessage>(this, m =>
            {
                switch (m.Type)
                {
                    case ApplicationMessageType.Exit:
                        
                        // CheckBeginInvokeOnUI runs the action at once when already on the UI
                        // thread and otherwise queues it to the dispatcher, so Exit can be sent
                        // from any thread.
                        DispatcherHelper.CheckBeginInvokeOnUI(() => App.Shutdown());
                        break;
                    case ApplicationMessageType.ShowWindow:
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            // The window is resolved from the container only on the first
                            // ShowWindow message, and later messages show that same instance.
                            if (App.MainWindow == null)
                            {
                                App.MainWindow = _container.GetInstance<MainWindow>();
                            }

                            App.MainWindow?.Show();
                        });
                        break;
                }
            });

            _container.GetInstance<TimerService>().Start();

            Messenger.Default.Send(new ApplicationMessage() { Type = ApplicationMessageType.ShowWindow });

            var arguments = _container.GetInstance<CommandLineArguments>();

           
            // The session is loaded only when all three arguments are present, and a blank name or
            // type or an empty Guid skips it.
            if(!string.IsNullOrWhiteSpace(arguments.DatabaseName) 
                && !string.IsNullOrWhiteSpace(arguments.LogType) 
                && arguments.SessiondId != Guid.Empty)
            {
                // Backup is the default, so any LogType other than the exact lowercase "restore",
                // for example "Restore" or "full", is read as a backup log.
                SessionLogType logType = SessionLogType.Backup;
                switch (arguments.LogType)
                {
                    case "backup": logType = SessionLogType.Backup; break;
                    case "restore": logType = SessionLogType.Restore; break;
                }
                var sessionKey = new SessionKey(arguments.DatabaseName, logType, arguments.SessiondId);

                var sessionReader = _container.GetInstance<ISessionReader>();
                var session = sessionReader.GetSession(sessionKey);
                // When GetSession returns null, nothing is watched and no CurrentSessionChanged
                // notification is sent.
                if(session != null)
                {
                    var watcher = _container.GetInstance<ISessionWatcher>();
                    watcher.WatchSession(sessionKey);
                    _messenger.Send(new NotificationMessage<SessionLogModel>(session, "CurrentSessionChanged"));
                }
            }
        }

        public void Exit()
        {

        }
    }
}
