/*
 * Angle conversion factors, and the name and version of the running assembly joined by one space
 * as a single string.
 */
using System;
using System.Reflection;

namespace pelnovel
{
    public static class Constants
    {
        public const double PI = Math.PI;
        public const double RAD_TO_DEG = 180.0 / Math.PI;
        public const double DEG_TO_RAD = Math.PI / 180.0;

        /// <summary>
        /// Program name and version shown in the dialog.
        /// </summary>
        public static string GetProtectedVersion()
        {
            // GetExecutingAssembly gives the assembly that holds this code.
            AssemblyName name = Assembly.GetExecutingAssembly().GetName();
            return name.Name + " " + name.Version;
        }
    }
}
