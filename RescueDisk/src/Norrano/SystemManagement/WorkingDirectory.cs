using System;

namespace Norrano.SystemManagement
{
    public static class WorkingDirectory
    {
        /// <summary>
        /// The folder of the running program, where the files shipped beside it are.
        /// </summary>
        public static string GetCurrentDirectory()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }
    }
}
