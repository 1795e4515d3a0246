using System;
using System.Threading;

namespace PluginInstallerWinForms
{
    public static class Retry
    {
        /// <summary>
        /// Runs the action until it succeeds, at most maxAttemptCount times, waiting retryInterval
        /// between tries. The last failure is thrown.
        /// </summary>
        public static void Do(Action action, TimeSpan retryInterval, int maxAttemptCount)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch when (attempt < maxAttemptCount)
                {
                    Thread.Sleep(retryInterval);
                }
            }
        }
    }
}
