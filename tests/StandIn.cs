using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Tests
{
	/// <summary>
	/// The setup the job tests share: a copy of the stand-in system sapdev in a new folder, which
	/// SAP_STANDIN_DIR points at, and the registry's Time Zones keys for Mono.
	/// </summary>
	internal static class StandIn
	{
		public static string CopySystem()
		{
			string dir = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			File.Copy(StubPath("SAP.Connector/systems/sapdev.xml"), Path.Combine(dir, "sapdev.xml"));
			Environment.SetEnvironmentVariable("SAP_STANDIN_DIR", dir);
			UseRegistry();
			return dir;
		}

		/// <summary>
		/// Mono reads HKEY_LOCAL_MACHINE from MONO_REGISTRY_PATH at its first registry access.
		/// </summary>
		public static void UseRegistry()
		{
			if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
				Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", StubPath("registry"));
		}

		public static string StubPath(string path, [CallerFilePath] string testFile = null)
		{
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(testFile), "../stubs", path));
		}
	}
}
