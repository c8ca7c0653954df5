using System;
using System.Reflection;

namespace GloveboxLib
{
    /// <summary>
    /// Tells the program's name and version, and those of the runtime and the system it runs on.
    /// </summary>
    public class VersionCheck
    {
        private readonly AssemblyName program;

        public VersionCheck(Assembly assembly)
        {
            program = assembly.GetName();
        }

        public override string ToString()
        {
            return string.Format("{0} {1}\n\nRuntime: {2}\nSystem: {3}",
                program.Name, program.Version, Environment.Version, Environment.OSVersion);
        }
    }
}
