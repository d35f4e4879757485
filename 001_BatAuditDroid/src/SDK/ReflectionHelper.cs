using BatAudit.SDK.Utils;
using System.Reflection;

namespace BatAudit.Droid.SDK
{
    public class ReflectionHelper : IReflectionHelper
    {
        public Assembly GetEntryAssembly()
        {
            // Returns this platform assembly, not the process entry assembly.
            return this.GetType().Assembly;
        }
    }
}
