/*
 * Holds a single custom action that only writes a start message to the installer log and reports
 * success.
 */
using WixToolset.Dtf.WindowsInstaller;

namespace WelviFen.Installer {
    public class CustomActions {
        [CustomAction]
        public static ActionResult CustomAction1(Session session) {
            session.Log("Begin CustomAction1");
            return ActionResult.Success;
        }
    }
}
