/*
 * Drives AgentContext through reflection on its private members. Each test writes the shared
 * config itself and waits for the agent's worker thread to load a config that locks one temp
 * folder. It then calls the load or window-check step directly, using a stub shell, and asserts
 * the resulting state. Dispose deletes the config after every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FolderLock.Stubs;
using Xunit;

namespace FolderLock.Tests
{
    // One class, because every test here shares the machine-wide config file.
    public class AgentTests : IDisposable
    {
        const string Explorer = @"C:\Windows\explorer.exe";
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// Normalized once so that it compares equal to the entry the agent is expected to hold in
        /// its blocked list.
        /// </summary>
        static readonly string Locked = PathUtil.Normalize(Path.GetTempPath() + "Locked");

        public void Dispose() { File.Delete(Paths.ConfigFile); }

        static void WriteConfig(string folders, int minute)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Paths.ConfigFile));
            // Only the opening of the JSON is written here, and callers close it with "]}".
            // Passing "{" instead leaves {"Folders":[{ in the file, which cannot be parsed.
            File.WriteAllText(Paths.ConfigFile, "{\"Folders\":[" + folders);
            // Each write gets its own chosen minute as its stamp, so successive versions are told
            // apart regardless of how quickly they are written.
            File.SetLastWriteTimeUtc(Paths.ConfigFile, new DateTime(2026, 1, 1, 0, minute, 0, DateTimeKind.Utc));
        }

        static object Get(AgentContext agent, string field)
        {
            return typeof(AgentContext).GetField(field, Private).GetValue(agent);
        }

        static string[] Blocked(AgentContext agent)
        {
            return (string[])Get(agent, "blocked");
        }

        static string[] Load(AgentContext agent)
        {
            typeof(AgentContext).GetMethod("LoadConfigIfChanged", Private).Invoke(agent, null);
            return Blocked(agent);
        }

        static void Check(AgentContext agent, ShellApplication shell)
        {
            typeof(AgentContext).GetMethod("CheckWindows", Private).Invoke(agent, new object[] { shell });
        }

        static string Entry(string path, bool locked)
        {
            // Entry("/tmp/Open", false) gives {"Path":"/tmp/Open","Locked":false}; the path is
            // inserted as given, with no escaping.
            return "{\"Path\":\"" + path + "\",\"Locked\":" + (locked ? "true}" : "false}");
        }

        // Waits for the agent's own worker thread to load the config, so that its first pass
        // does not race the test's calls; its next pass comes two seconds later.
        static AgentContext StartedAgent()
        {
            WriteConfig(Entry(Locked, true) + "]}", 1);
            var agent = new AgentContext();
            // Polls every 100 ms at most 50 times, so it gives up after about five seconds and
            // returns the agent whether or not anything was loaded.
            for (int i = 0; i < 50 && Blocked(agent).Length == 0; i++)
                Thread.Sleep(100);
            return agent;
        }

        [Fact]
        public void StartedAgentLoadsLockedFolders()
        {
            Assert.Equal(new[] { Locked }, Blocked(StartedAgent()));
        }

        [Fact]
        public void ConfigKeepsLockedEntriesRetriesBadFileAndMissingFileUnlocks()
        {
            var agent = StartedAgent();
            WriteConfig(Entry("/tmp/Open", false) + "," + Entry("/tmp/Other/", true) + "]}", 2);
            // The unlocked entry is dropped, and the locked one is expected back without its
            // trailing slash.
            Assert.Equal(new[] { "/tmp/Other" }, Load(agent));
            // The fixed file keeps the broken one's stamp: only a successful read stores it.
            WriteConfig("{", 3);
            Assert.Equal(new[] { "/tmp/Other" }, Load(agent));
            WriteConfig(Entry(Locked, true) + "]}", 3);
            Assert.Equal(new[] { Locked }, Load(agent));
            File.Delete(Paths.ConfigFile);
            // With the file gone, the blocked list empties instead of keeping the last good
            // config.
            Assert.Empty(Load(agent));
        }

        [Fact]
        public void ExplorerWindowsInLockedFoldersGoToThisPcOrClose()
        {
            var agent = StartedAgent();
            var shell = new ShellApplication();
            var inside = shell.Add(Explorer, Locked);
            // An upper-cased parent plus a subfolder: matching is expected to ignore case and
            // cover folders below a locked one.
            var sub = shell.Add(Explorer, Locked.ToUpperInvariant() + "/Sub");
            var outside = shell.Add(Explorer, "/tmp/Other");
            var browser = shell.Add(@"C:\Program Files\Internet Explorer\iexplore.exe", Locked);
            // The extra flag marks this window as refusing; it is expected to be closed rather
            // than redirected, so it is absent from shell.Open.
            var refusing = shell.Add(Explorer, Locked, true);
            Check(agent, shell);
            Assert.Equal("shell:MyComputerFolder", inside.Path);
            Assert.Equal("shell:MyComputerFolder", sub.Path);
            Assert.Equal("/tmp/Other", outside.Path);
            Assert.Equal(Locked, browser.Path);
            Assert.Equal(new[] { inside, sub, outside, browser }, shell.Open);
        }

        [Fact]
        public void BlockShowsTrayIconAndWarnsOncePerPathWithinFiveSeconds()
        {
            var agent = StartedAgent();
            var shell = new ShellApplication();
            shell.Add(Explorer, Locked);
            Check(agent, shell);
            // Pumps pending window messages before the tray icon's visibility is read.
            Application.DoEvents();
            Assert.True(((NotifyIcon)Get(agent, "icon")).Visible);
            var notices = (Dictionary<string, DateTime>)Get(agent, "lastNotice");
            DateTime first = notices[Locked];
            // The second check falls well inside five seconds of the first, so the stored notice
            // time for this path must stay unchanged.
            Thread.Sleep(20);
            shell.Add(Explorer, Locked);
            Check(agent, shell);
            Assert.Equal(first, notices[Locked]);
        }
    }
}
