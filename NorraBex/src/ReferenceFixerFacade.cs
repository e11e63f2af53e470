/*
 * Loads QuabevikReferenceFixer.dll from this assembly's folder at runtime, finds its
 * ReferenceFixer type, and calls its FixReferences method through reflection with the given type.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace NorraBex
{
    public class ReferenceFixerFacade
    {
        public static void FixReferences(Type referenceType)
        {
            var fixerAssembly = Assembly
                .LoadFile(Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().Location).LocalPath),
                    "QuabevikReferenceFixer.dll"));
            
            // Matches on the simple name only, so the first type named ReferenceFixer in any
            // namespace is used.
            var fixerType = fixerAssembly.GetTypes()
                .FirstOrDefault(t => t.Name == "ReferenceFixer");

            var fixReferencesMethod = fixerType.GetMethod("FixReferences");
            // Passing null as the target works only for a static method.
            fixReferencesMethod.Invoke(null, new object[] { referenceType });
        }
    }
}
