/*
 * Two installer custom actions migrate an earlier WelviFen VSS writer setup to the garrodex
 * layout. MoveAppFolder takes writer subfolders from the belraNia or Sellalor tree under the
 * common application data folder and moves them into garrodex\WelviFen\VSSWriter. It then deletes
 * the old folder and prunes the empty directories left in both old trees through
 * DeleteEmptySubtree. MoveServices rewrites the ImagePath registry value of each writer service so
 * that it points at VSSWriter\WelviFen.VssWriter.exe under INSTALLFOLDER, keeping its arguments.
 * The two actions share no state, and each turns an uncaught exception into a logged Failure.
 */
using System;
using System.IO;
using WixToolset.Dtf.WindowsInstaller;

namespace WelviFen.Installer {
    public class GarrodexUpgrade {
        [CustomAction]
        public static ActionResult MoveAppFolder(Session session) {
            session.Log("Begin of action: MoveAppFolder");
            try {
                // Looks for the belraNia folder first. The Sellalor folder is checked only when
                // belraNia is absent, so at most one old folder is migrated per run.
                var oldFolder = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    @"belraNia\WelviFen\VSSWriter\"));
                if (!oldFolder.Exists) {
                    session.Log("no old appData belraNia folder found");
                    oldFolder = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        @"Sellalor\WelviFen\VSSWriter\"));
                    if (!oldFolder.Exists) {
                        session.Log("no old appData Sellalor folder found");
                        return ActionResult.Success;
                    }
                }

                var newFolder = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    @"garrodex\WelviFen\VSSWriter\"));
                if (!newFolder.Exists) {
                    // Create also makes any missing parents, so the garrodex and WelviFen levels
                    // need not exist beforehand.
                    newFolder.Create();
                }

                // A writer folder that already exists under garrodex is kept as it is. The old
                // copy is not merged and is discarded by the recursive delete below.
                foreach (var directory in oldFolder.GetDirectories()) {
                    if (Directory.Exists(Path.Combine(newFolder.FullName, directory.Name))) {
                        session.Log("skipping existing folder " + directory.Name);
                        continue;
                    }

                    session.Log("moving writer folder " + directory.Name);
                    directory.MoveTo(Path.Combine(newFolder.FullName, directory.Name));
                }
                // Only subdirectories were moved, so loose files lying directly in the old
                // VSSWriter folder go with this delete. A failure here reaches the outer handler
                // and fails the action.
                oldFolder.Delete(true);

                // Pruning has its own try, so an error here leaves the result as Success once the
                // move has finished.
                try {
                    // clean belraNia folder
                    DeleteEmptySubtree(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "belraNia"));
                    DeleteEmptySubtree(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Sellalor"));
                } catch (Exception e) {
                    session.Log("IGNORED Error: delete old subtree failed. Message: " + e.Message);
                }
            } catch (Exception ex) {
                session.Log("ERROR: move application folder. Message: " + ex.Message);
                return ActionResult.Failure;
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Removes startLocation and every directory beneath it that holds no files, working
        /// bottom-up, and keeps any branch that holds a file. For a\b\c where c is empty and b
        /// holds a file, c is deleted, b stays, and a stays because it still contains b.
        /// </summary>
        private static void DeleteEmptySubtree(string startLocation) {
            if (!Directory.Exists(startLocation)) return;

            foreach (var directory in Directory.GetDirectories(startLocation)) {
                // Recursing before the emptiness check lets a parent go once all of its children
                // have just been removed; a child that the recursion removed itself is passed over.
                DeleteEmptySubtree(directory);
                if (Directory.Exists(directory) && Directory.GetFiles(directory).Length == 0 && Directory.GetDirectories(directory).Length == 0) {
                    Directory.Delete(directory, false);
                }
            }

            if (Directory.GetFiles(startLocation).Length == 0 && Directory.GetDirectories(startLocation).Length == 0) {
                Directory.Delete(startLocation, false);
            }
        }


        [CustomAction]
        public static ActionResult MoveServices(Session session) {
            session.Log("Begin of action: MoveServices");
            try {
                var installFolder = session["INSTALLFOLDER"];
                session.Log("INSTALLFOLDER: " + installFolder);
                // Target path for every writer service; an INSTALLFOLDER of C:\App gives
                // C:\App\VSSWriter\WelviFen.VssWriter.exe.
                var writerExePath = Path.Combine(installFolder, "VSSWriter", "WelviFen.VssWriter.exe");
                // Every service key whose name starts with WelviFen.VssWriter, ignoring case, is
                // treated as a writer instance.
                using (var servicesKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services")) {
                    if (servicesKey != null) {
                        foreach (var serviceName in servicesKey.GetSubKeyNames()) {
                            if (!serviceName.StartsWith("WelviFen.VssWriter", StringComparison.OrdinalIgnoreCase)) continue;
                            session.Log("Begin of action: found service " + serviceName);
                            using (var serviceKey = servicesKey.OpenSubKey(serviceName, true)) {
                                // A missing ImagePath yields the default empty string, which holds
                                // no quote and is skipped below; null arises only when the subkey
                                // could not be opened.
                                string imagePath = serviceKey?.GetValue("ImagePath", "")?.ToString();
                                if (imagePath == null) continue;
                                // Only an ImagePath whose executable is wrapped in double quotes
                                // is handled. For "C:\Old\WelviFen.VssWriter.exe" -n A, start is 0
                                // and end is the index of the second quote. The substring keeps
                                // both quotes until Trim strips them, and args becomes -n A.
                                int start = imagePath.IndexOf(@"""", StringComparison.Ordinal);
                                int end = -1;
                                if (start > -1) {
                                    end = imagePath.IndexOf(@"""", start + 1, StringComparison.Ordinal);
                                }
                                // An unquoted path, or one with a single quote mark, is left
                                // unchanged.
                                if (end == -1) continue;
                                string actualImagePath = imagePath.Substring(start, end - start + 1).Trim('"');
                                session.Log("service path: " + actualImagePath);
                                string args = imagePath.Substring(end + 1).TrimStart();
                                // A service that already points at writerExePath, by exact ordinal
                                // comparison, is left as it is.
                                if (string.IsNullOrEmpty(writerExePath) ||
                                    string.Equals(actualImagePath, writerExePath)) continue;
                                session.Log($"moving service from '{actualImagePath}' to '{writerExePath}'");
                                // The path is quoted again and the original arguments follow after
                                // a space, which remains as a trailing space when args is empty.
                                imagePath = "\"" + writerExePath + "\" " + args;
                                serviceKey.SetValue("ImagePath", imagePath, Microsoft.Win32.RegistryValueKind.String);

                            }
                        }
                    } else {
                        session.Log("ERROR: services registry key not found");
                        return ActionResult.Failure;
                    }
                }
            } catch (Exception ex) {
                session.Log("ERROR: move MoveServices. Message: " + ex.Message);
                return ActionResult.Failure;
            }
            return ActionResult.Success;

        }
    }
}
