using System;

namespace PluginInstallerWinForms
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// True when the exception or any of its inner exceptions is a T.
        /// </summary>
        public static bool IsTypeOfOrInnerExceptionContains<T>(this Exception exception) where T : Exception
        {
            for (var ex = exception; ex != null; ex = ex.InnerException)
            {
                if (ex is T)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
