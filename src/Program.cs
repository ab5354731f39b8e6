/*
 * Runs the Windows Forms message loop with an AgentContext on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace FolderLock
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new AgentContext());
        }
    }
}
