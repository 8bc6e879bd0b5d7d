/*
 * Reports the running Windows version by comparing the major and minor numbers of
 * Environment.OSVersion, and exposes one instance through application resources.
 */
using System;
using System.Linq;
using System.Management;
using System.Windows;

namespace DorreTor.Module
{
    public class Hardware
    {
        /// <summary>
        /// 当前实例
        /// </summary>
        public static Hardware Current 
        {
            // Falls back to a new instance when the "hardware" resource is missing; the properties
            // read no instance state, so either instance gives the same answers.
            get
            {
                if (Application.Current.Resources.Contains("hardware"))
                {
                    return Application.Current.Resources["hardware"] as Hardware;
                }

                return new Hardware();
            }
        }

        /// <summary>
        /// 是否在WINDOWS7之后
        /// </summary>
        public bool IsAfterWindows7
        {
            get
            {
                var version = Environment.OSVersion.Version;
                int major = version.Major;
                int minor = version.Minor;

                // True for 6.1 and later, so Windows 7 itself counts; 6.0 gives false and 10.0
                // gives true.
                return major > 6 || major == 6 && minor >= 1;
            }
        }

        /// <summary>
        /// 是否是WIN7
        /// </summary>
        public bool IsWindows7
        {
            get
            {
                var version = Environment.OSVersion.Version;
                int major = version.Major;
                int minor = version.Minor;

                return major == 6 && minor == 1;
            }
        }

        /// <summary>
        /// Instance form of IsStaticWindows8, returning the same value.
        /// </summary>
        public bool IsWindows8
        {
            get
            {
                return Hardware.IsStaticWindows8;
            }

        }

        public static bool IsStaticWindows8
        {
            get
            {
                var version = Environment.OSVersion.Version;
                int major = version.Major;
                int minor = version.Minor;

                // True for 6.x with a minor above 1, such as 6.2 and 6.3, and for any major above 6,
                // such as 10.0. False for 6.1 and earlier.
                return major > 6 || major == 6 && minor > 1;
            }
        }

        /// <summary>
        /// Constant false; nothing in the getter depends on build settings.
        /// </summary>
        public static bool IsDebug
        {
            get
            {
                return false;
            }
        }
    }
}
