/*
 * Runs a hidden tray agent whose background STA thread uses the Shell.Application COM object to
 * poll open Explorer windows about every 400 ms. The list of locked folders is reloaded from the
 * config file only when that file's last-write time changes. An Explorer window showing a folder
 * under a locked path is sent to the computer view, or closed if that navigation fails. A warning
 * balloon is then posted to the UI thread through a hidden control.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace FolderLock
{
    // ==================================================================
    //  Windows Forms tray agent.
    //  Každých ~400 ms projde okna Průzkumníka, u chráněné cesty
    //  okno přesměruje na "Tento počítač", případně ho zavře.
    // ==================================================================
    internal class AgentContext : ApplicationContext
    {
        readonly NotifyIcon icon;
        readonly Control ui;
        readonly Dictionary<string, DateTime> lastNotice = new Dictionary<string, DateTime>();

        volatile string[] blocked = new string[0];
        /// <summary>
        /// MinValue never equals a real file time, so the first check always loads the config.
        /// </summary>
        DateTime configStamp = DateTime.MinValue;

        public AgentContext()
        {
            // The control is created on the constructing thread and its handle is forced here, so
            // that the worker thread can later call BeginInvoke on it.
            ui = new Control();
            ui.CreateControl();

            icon = new NotifyIcon
            {
                Icon = SystemIcons.Shield,
                Text = "FolderLock",
                Visible = false
            };

            var t = new Thread(Loop) { IsBackground = true };
            // The Shell.Application COM object is used from this thread, which runs in a
            // single-threaded apartment.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        void LoadConfigIfChanged()
        {
            try
            {
                if (!File.Exists(Paths.ConfigFile))
                {
                    blocked = new string[0];
                    return;
                }
                DateTime stamp = File.GetLastWriteTimeUtc(Paths.ConfigFile);
                if (stamp == configStamp)
                    return;
                AppConfig cfg = Json.Read<AppConfig>(Paths.ConfigFile);
                // The stamp is stored only after a successful read, so a file that fails to parse
                // is tried again on the next check.
                configStamp = stamp;
                blocked = (cfg.Folders ?? new List<FolderEntry>())
                    .Where(f => f.Locked)
                    .Select(f => PathUtil.Normalize(f.Path))
                    .Where(p => p != null)
                    .ToArray();
            }
            catch { }
        }

        void Loop()
        {
            object shell = null;
            int tick = 0;
            while (true)
            {
                try
                {
                    // With tick at 0, 5, 10 and so on, the config is checked about every two
                    // seconds.
                    if (tick++ % 5 == 0)
                        LoadConfigIfChanged();

                    if (blocked.Length > 0)
                    {
                        if (shell == null)
                            shell = Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application"));

                        CheckWindows(shell);
                    }
                }
                catch
                {
                    // Any failure drops the COM object, so it is created again on the next tick.
                    shell = null;
                }
                Thread.Sleep(400);
            }
        }

        void CheckWindows(dynamic shell)
        {
            dynamic wins = shell.Windows();
            // The loop walks backwards, so closing a window does not shift the indices still to be
            // visited.
            for (int i = wins.Count - 1; i >= 0; i--)
            {
                dynamic w = null;
                string path = null;
                string fullName = null;
                try
                {
                    w = wins.Item(i);
                    if (w == null)
                        continue;
                    fullName = w.FullName;
                    // The shell window list can hold windows from other hosts, so only windows
                    // whose host is explorer.exe are checked.
                    if (fullName == null ||
                        !fullName.EndsWith("explorer.exe", StringComparison.OrdinalIgnoreCase))
                        continue;
                    // This chain throws for windows that are not showing a folder, and those
                    // windows are skipped.
                    path = w.Document.Folder.Self.Path;
                }
                catch
                {
                    continue;
                }

                string norm = PathUtil.Normalize(path);
                if (norm == null)
                    continue;

                string hit = blocked.FirstOrDefault(b => PathUtil.IsUnder(norm, b));
                if (hit != null)
                {
                    bool nav = false;
                    try
                    {
                        w.Navigate2("shell:MyComputerFolder");
                        nav = true;
                    }
                    catch { }
                    if (!nav)
                    {
                        try { w.Quit(); } catch { }
                    }
                    Notify(path);
                }
            }
        }

        void Notify(string path)
        {
            DateTime last;
            if (lastNotice.TryGetValue(path, out last))
            {
                // Repeats for the same path within five seconds are dropped, so a user who keeps
                // reopening a locked folder gets only one balloon.
                if ((DateTime.UtcNow - last).TotalSeconds < 5)
                    return;
            }
            lastNotice[path] = DateTime.UtcNow;
            try
            {
                // The balloon must be shown on the thread that owns the icon, so the call is
                // marshalled there.
                ui.BeginInvoke(new Action(() =>
                {
                    icon.Visible = true;
                    icon.ShowBalloonTip(4000,
                        "Přístup zablokován",
                        "Složka \"" + path + "\" je na tomto počítači zamčená.",
                        ToolTipIcon.Warning);
                }));
            }
            catch { }
        }
    }
}
