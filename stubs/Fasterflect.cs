// Stand-in for the Fasterflect library, which is not served as a package: the two reflection helpers
// that the project calls, on public and non-public instance members.
using System.Linq;
using System.Reflection;

namespace Fasterflect
{
    public static class ReflectionExtensions
    {
        private const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static object GetPropertyValue(this object obj, string name)
        {
            return obj.GetType().GetProperty(name, InstanceMembers).GetValue(obj, null);
        }

        public static object CallMethod(this object obj, string name, params object[] parameters)
        {
            MethodInfo method = obj.GetType().GetMethod(name, InstanceMembers, null, parameters.Select(p => p.GetType()).ToArray(), null);
            return method.Invoke(obj, parameters);
        }
    }
}
