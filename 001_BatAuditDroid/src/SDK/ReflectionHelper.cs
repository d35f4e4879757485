/*
 * Reports the assembly that defines this class as the entry assembly.
 */
using BatAudit.SDK.Utils;
using System.Reflection;

[assembly: Xamarin.Forms.Dependency(typeof(BatAudit.Droid.SDK.ReflectionHelper))]

namespace BatAudit.Droid.SDK
{
    public class ReflectionHelper : IReflectionHelper
    {
        public Assembly GetEntryAssembly()
        {
            return this.GetType().Assembly;
        }
    }
}
