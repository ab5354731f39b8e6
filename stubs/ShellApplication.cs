// Stand-in for Windows' Shell.Application COM object, which Mono lacks. It holds only the
// members that AgentContext.CheckWindows calls; on Windows the real shell is used.
using System;
using System.Collections.Generic;

namespace FolderLock.Stubs
{
    public class ShellApplication
    {
        public readonly List<ShellWindow> Open = new List<ShellWindow>();

        // The application serves as its own window collection.
        public ShellApplication Windows() { return this; }

        public int Count { get { return Open.Count; } }

        public ShellWindow Item(int index) { return Open[index]; }

        public ShellWindow Add(string fullName, string path, bool refusesNavigation = false)
        {
            var w = new ShellWindow { Owner = this, FullName = fullName, Path = path, RefusesNavigation = refusesNavigation };
            Open.Add(w);
            return w;
        }
    }

    public class ShellWindow
    {
        public ShellApplication Owner;
        public string FullName;
        public string Path;
        public bool RefusesNavigation;

        // The view, its folder and the folder's item are all the window itself here.
        public ShellWindow Document { get { return this; } }
        public ShellWindow Folder { get { return this; } }
        public ShellWindow Self { get { return this; } }

        public void Navigate2(string target)
        {
            if (RefusesNavigation)
                throw new InvalidOperationException("Navigation refused.");
            Path = target;
        }

        public void Quit() { Owner.Open.Remove(this); }
    }
}
