// Stand-in for the TestManager host's plug-in API: the attribute that names a remote.
using System;

namespace ObvaRo.TestManager.TMRemoteControlBase
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TMRemoteAttribute : Attribute
    {
        public TMRemoteAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
