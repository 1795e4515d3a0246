using System;
using System.Runtime.InteropServices;

namespace PluginInstallerWinForms
{
    /// <summary>
    /// Calls into Wintab32.dll, the tablet interface.
    /// </summary>
    public static class CWintabFuncs
    {
        [DllImport("Wintab32.dll", CharSet = CharSet.Ansi)]
        public static extern uint WTInfoA(uint wCategory, uint nIndex, IntPtr lpOutput);
    }
}
