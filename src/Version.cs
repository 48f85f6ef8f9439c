/*
 * Holds the major and minor IIS version numbers read from the registry.
 */
using System;

namespace MqIISUtil
{
    class Version
    {
        public int Major;
        public int Minor;
        public Version(int major, int minor)
        {
            this.Major = major;
            this.Minor = minor;
        }
    }
}
