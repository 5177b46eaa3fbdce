/*
 * Parameterless exception type that adds no message, data or members to Exception.
 */
using System;
namespace AldeLin
{
    public class ConfigChangedException : Exception
    {
        public ConfigChangedException() : base()
        {

        }
    }
}
