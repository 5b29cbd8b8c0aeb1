// Stand-in for the desktop framework's utilities that the policies use: argument checks and the
// event log (Sage.Diagnostics), component activation (Sage.Activation), XML helpers (Sage.Xml)
// and the accounting system's configuration (Sage.Configuration).
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;

namespace Sage.Diagnostics
{
   public enum MessageType { Warning, Error }

   public static class ArgumentValidator
   {
      public static void ValidateNonEmptyString(string value, string name, string source)
      {
         if (String.IsNullOrEmpty(value))
            throw new ArgumentException(String.Format("{0}: {1} must not be empty.", source, name), name);
      }

      public static void ValidateNonNullReference(object value, string name, string source)
      {
         if (value == null)
            throw new ArgumentNullException(name, String.Format("{0}: {1} must not be null.", source, name));
      }
   }

   /// <summary>
   /// Writes each message to standard error.
   /// </summary>
   public static class EventLogger
   {
      public static void WriteMessage(string source, string message, MessageType type)
      {
         Console.Error.WriteLine("{0} {1}: {2}", type, source, message);
      }
   }
}

namespace Sage.Activation
{
   public enum ActivationType { COM, DotNet }

   /// <summary>
   /// Creates components by name; gives null when the named type can't be found.
   /// </summary>
   public static class TypeFactory
   {
      /// <summary>
      /// There is no COM here: the component is the loaded type whose ProgId attribute or full
      /// name fits.
      /// </summary>
      public static object CreateCOMComponent(string progId)
      {
         foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
         {
            Type[] types;
            try
            {
               types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
               types = e.Types;
            }
            foreach (Type type in types)
            {
               if (type != null && (type.FullName == progId || type.GetCustomAttribute<ProgIdAttribute>()?.Value == progId))
                  return Activator.CreateInstance(type);
            }
         }
         return null;
      }

      public static object CreateDotNetComponent(string assemblyName, string typeName)
      {
         return Assembly.Load(assemblyName).CreateInstance(typeName);
      }

      public static object CreateDotNetComponent(string assemblyName, string typeName, string codebase)
      {
         if (String.IsNullOrEmpty(codebase))
            return CreateDotNetComponent(assemblyName, typeName);
         return Assembly.LoadFrom(codebase).CreateInstance(typeName);
      }
   }
}

namespace Sage.Xml
{
   public static class XmlHelper
   {
      public static string GetRequiredAttribute(XmlNode node, string name)
      {
         XmlAttribute attribute = node.Attributes?[name];
         if (attribute == null)
            throw new ArgumentException(String.Format("The {0} element lacks the required attribute {1}.", node.Name, name), name);
         return attribute.Value;
      }
   }
}

namespace Sage.Configuration
{
   public enum SystemModeEnum { Enterprise, Workstation, Offline }

   public static class Paths
   {
      public static class Accounting
      {
         /// <summary>
         /// The mode the accounting system runs in; the desktop may change it while it runs.
         /// </summary>
         public static SystemModeEnum SystemMode { get; set; } = SystemModeEnum.Workstation;
      }
   }
}
