/*
 * Carries an app icon's availability flag and its version number.
 */
using System;
using System.Xml.Serialization;

namespace AldeLin.Model.Configuration
{
    public class AppIcon
    {
        public bool Available { get; set; }
        public int Version { get; set; }
    }
}
