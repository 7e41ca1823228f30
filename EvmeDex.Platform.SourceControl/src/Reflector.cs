using System;
using System.Linq;
using System.Reflection;

namespace EvmeDex.Platform.SourceControl.SubversionPlugin
{
    /// <summary>
    /// Reaches non-public types and members by name within one namespace (used by FolderSelectDialog).
    /// </summary>
    public class Reflector
    {
        private const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly string _namespace;

        public Reflector(string ns)
        {
            _namespace = ns;
        }

        /// <summary>
        /// Looks up "Outer.Nested" names: the first part in the namespace, the rest as nested types.
        /// </summary>
        public Type GetType(string typeName)
        {
            string[] names = typeName.Split('.');
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(_namespace + "." + names[0]))
                .FirstOrDefault(t => t != null);
            for (int i = 1; i < names.Length && type != null; i++)
            {
                type = type.GetNestedType(names[i], BindingFlags.Public | BindingFlags.NonPublic);
            }
            return type;
        }

        public object New(string name, params object[] parameters)
        {
            Type type = GetType(name);
            ConstructorInfo ctor = type.GetConstructors(AllInstance).First(c => c.GetParameters().Length == parameters.Length);
            return ctor.Invoke(parameters);
        }

        public object Call(object obj, string func, params object[] parameters)
        {
            return CallAs2(obj.GetType(), obj, func, parameters);
        }

        public object CallAs(Type type, object obj, string func, params object[] parameters)
        {
            return CallAs2(type, obj, func, parameters);
        }

        /// <summary>
        /// Out and ref values are written back into the parameters array.
        /// </summary>
        public object CallAs2(Type type, object obj, string func, object[] parameters)
        {
            MethodInfo method = type.GetMethod(func, AllInstance);
            return method.Invoke(obj, parameters);
        }

        public object GetEnum(string typeName, string name)
        {
            Type type = GetType(typeName);
            return type.GetField(name).GetValue(null);
        }
    }
}
