using System;
using System.Collections.Generic;

namespace PluginInstallerWinForms
{
    /// <summary>
    /// Thrown when an install folder is held: by the named processes, or, when none is named, at
    /// Path.
    /// </summary>
    public class KillProcessException : Exception
    {
        public List<string> ProcesesNames { get; set; }

        public string Path { get; set; }
    }
}
