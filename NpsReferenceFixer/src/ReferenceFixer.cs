/*
 * Makes the assembly load context that holds a given type able to load Microsoft.Data.SqlClient
 * and other assemblies stored beside the executing assembly. FixReferences first finds that
 * context. It then loads SqlClient from the runtimes subfolder into it and appends the win-x86
 * native folder to PATH. Last, it registers a Resolving handler that looks for any missing
 * assembly as its simple name plus ".dll" in the executing assembly's directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;

namespace NpsReferenceFixer
{
	public class ReferenceFixer
	{
		static string GetAssemblyPath (Assembly assembly)
		{
			var uriString = assembly.Location;
			var uri = new Uri(uriString);
			return uri.LocalPath;
		}

		static string GetAssemblyDirectory (Assembly assembly)
		{
			var path = GetAssemblyPath(assembly);
			return Path.GetDirectoryName(path);
		}

		static string GetCurrentAssemblyDirectory ()
		{
			var currentAssembly = Assembly.GetExecutingAssembly();
			return GetAssemblyDirectory(currentAssembly);
		}

		static AssemblyLoadContext FindLoadContext (Type referenceType)
		{
			var allAlcs = AssemblyLoadContext.All;

			foreach (var alc in allAlcs) {
				// The first context that contains the type's assembly is returned.
				if (alc.Assemblies.Contains(referenceType.Assembly)) {
					return alc;
				}
			}

			throw new Exception("Unable to find the current Assembly Load Context");
		}

		static void FixSqlClientReferences (AssemblyLoadContext targetAlc)
		{
			string currentAssemblyLocation = GetCurrentAssemblyDirectory();

			// Load SqlClient into the target context
			var sqlClientAssemblyPath = Path.Combine(currentAssemblyLocation, @"runtimes\win\lib\net8.0\Microsoft.Data.SqlClient.dll");
			targetAlc.LoadFromAssemblyPath(sqlClientAssemblyPath);

			// Current path might not contain native libraries. ADD THEM
			var currentAssemblyNativeDirectory = Path.Combine(currentAssemblyLocation, @"runtimes\win-x86\native");
			var pathVariable = Environment.GetEnvironmentVariable("PATH");

			// The search includes the trailing ";" that the append below writes, so a second call
			// in the same process finds the entry and does not add it again.
			if (!pathVariable.Contains(currentAssemblyNativeDirectory + ";")) {
				var newPath = pathVariable + ";" + currentAssemblyNativeDirectory + ";";
				Environment.SetEnvironmentVariable("PATH", newPath);
			}
		}

		public static void FixReferences (Type referenceType)
		{
			var alc = FindLoadContext(referenceType);

			FixSqlClientReferences(alc);
			ConfigureLostReferences(alc);
		}

		static void ConfigureLostReferences (AssemblyLoadContext targetAlc)
		{
			// Resolving is raised only after the context's own loading has failed for a name.
			targetAlc.Resolving += TargetAlc_Resolving;
		}

		private static Assembly TargetAlc_Resolving (AssemblyLoadContext loadContext, AssemblyName assemblyName)
		{
			var currentAssemblyLocation = GetCurrentAssemblyDirectory();
			var missingAssemblyPath = Path.Combine(currentAssemblyLocation, assemblyName.Name + ".dll");
			
			// Force load it through the context
			if (File.Exists(missingAssemblyPath)) {
				return loadContext.LoadFromAssemblyPath(missingAssemblyPath);
			}

			// Returning null leaves the name unresolved by this handler.
			return null;
		}

	}
}
