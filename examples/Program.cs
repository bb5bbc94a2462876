/*
 * Drives the library from the command line, acting as the configuration tool or as the
 * synchronization engine depending on the command. Main builds the work folders, copies the system
 * data file only when it is absent, and copies the agent configuration over its previous copy on
 * every run. It then sets the engine's folder settings and dispatches the command. An exception
 * inside a command gives exit code 2, and bad usage gives 1. Discover writes a proxy assembly for
 * the functions the configuration lists, while Import, Export and SetPassword each create a new
 * SAPMA and call it through one engine interface.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

using Microsoft.MetadirectoryServices;
using Microsoft.MetadirectoryServices.ERP;

namespace Example
{
	/// <summary>
	/// Plays the two hosts of the library: the configuration tool (discover, search, write the
	/// proxy assembly) and the synchronization engine (import, export, set password).
	/// Everything it writes goes to the folder "work" beside the program.
	/// </summary>
	class Program
	{
		const string AgentName = "SAPUsers";
		const string Host = "sapdev";
		const string User = "RFCUSER";
		const string Password = "Secret01";

		/// <summary>
		/// Main sets both folders before dispatching, and every command builds its paths from them,
		/// so a command must not run before Main has set them.
		/// </summary>
		static string _work;
		static string _extensions;

		static int Main(string[] args)
		{
			// Only the first argument is checked here; export and setpassword read args[1] and
			// args[2] directly, so a missing argument throws inside the try and ends with exit
			// code 2.
			if (args.Length < 1)
			{
				Console.WriteLine("usage: Example.exe discover | import full|delta | export <file> | setpassword <user> <password>");
				return 1;
			}

			string baseDir = AppDomain.CurrentDomain.BaseDirectory;
			_work = Path.Combine(baseDir, "work");
			_extensions = Path.Combine(_work, "Extensions");
			string systemDir = Path.Combine(_work, "system");
			Directory.CreateDirectory(_extensions);
			Directory.CreateDirectory(systemDir);

			// The stand-in SAP system keeps its data in a copy, so the shipped sample stays as it is.
			if (Environment.GetEnvironmentVariable("SAP_STANDIN_DIR") == null)
			{
				Environment.SetEnvironmentVariable("SAP_STANDIN_DIR", systemDir);
			}
			// The variable is read back after the check above, so a folder set outside the process
			// takes precedence over the work folder.
			string systemFile = Path.Combine(Environment.GetEnvironmentVariable("SAP_STANDIN_DIR"), Host + ".xml");
			// An existing file is kept, so changes made by earlier exports persist across runs.
			if (!File.Exists(systemFile))
			{
				File.Copy(Path.Combine(baseDir, "data/sapdev.xml"), systemFile);
			}
			// The copy is overwritten each run, so edits to the copy in the extensions folder are
			// lost.
			File.Copy(Path.Combine(baseDir, "config/" + AgentName + ".xml"), Path.Combine(_extensions, AgentName + ".xml"), true);

			// The engine's folders: the agent's name is the last part of its folder.
			MAUtils.MAFolder = "MAData\\" + AgentName;
			Utils.ExtensionsDirectory = _extensions;

			try
			{
				switch (args[0])
				{
					case "discover":
						Discover();
						break;
					case "import":
						// Only the exact word "full" gives a full import; any other word, or none,
						// gives a delta import.
						Import(args.Length > 1 && args[1] == "full");
						break;
					case "export":
						Export(args[1]);
						break;
					case "setpassword":
						SetPassword(args[1], args[2]);
						break;
					default:
						Console.WriteLine("unknown command: " + args[0]);
						return 1;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("{0}: {1}", ex.GetType().Name, ex.Message);
				return 2;
			}

			return 0;
		}

		static string ConnectionString
		{
			get { return string.Format("ASHOST={0} SYSNR=00 CLIENT=800 USER={1} PASSWD={2} LANG=E", Host, User, Password); }
		}

		/// <summary>
		/// The configuration tool: caches the system's functions, searches them and writes the
		/// proxy assembly for the functions the agent's configuration uses.
		/// </summary>
		static void Discover()
		{
			SAPBapiDiscoveryAgent discovery = new SAPBapiDiscoveryAgent(ConnectionString);
			discovery.OnBeginMetadataCaching += delegate(object sender, int count) { Console.WriteLine("caching {0} functions", count); };
			discovery.OnMetadataCachingProgress += delegate(object sender, float percentage, ref bool cancelled) { Console.WriteLine("  {0:0}%", percentage); };
			discovery.OnEndMetadataCaching += delegate(object sender, EventArgs e) { Console.WriteLine("caching done"); };
			Console.WriteLine("DownloadAndCacheMetadata: {0}", discovery.DownloadAndCacheMetadata());
			Console.WriteLine("cache file: {0}", discovery.Filename);
			Console.WriteLine("functions BAPI_USER*: {0}", string.Join(", ", discovery.SearchFunctionsByName("BAPI_USER*")));
			Console.WriteLine("functions using BAPIADDR3: {0}", string.Join(", ", discovery.SearchFunctionsByStructureName("BAPIADDR3")));

			// The proxy assembly is saved into the folder that is current when the writer is made.
			string current = Environment.CurrentDirectory;
			Environment.CurrentDirectory = _extensions;
			SAPMAILWriter writer = new SAPMAILWriter(AgentName, AgentName + "Proxy");
			// Keyed by structure name, so a structure used by several functions is handed to the
			// writer once. If two listed functions both use BAPIADDR3, the second call to
			// AddStructures gets an array without it.
			Hashtable structuresAdded = new Hashtable();
			XmlDocument config = new XmlDocument();
			config.Load(Path.Combine(_extensions, AgentName + ".xml"));
			foreach (XmlAttribute name in config.SelectNodes("/config/functions/function/@name"))
			{
				ERPFunctionMetadata function;
				ERPStructureMetadata[] structures;
				discovery.GetFunctionMetadataInfo(name.Value, out function, out structures);
				ArrayList newStructures = new ArrayList();
				foreach (ERPStructureMetadata structure in structures)
				{
					if (!structuresAdded.Contains(structure.Name))
					{
						structuresAdded[structure.Name] = structure;
						newStructures.Add(structure);
					}
				}
				writer.AddStructures((ERPStructureMetadata[])newStructures.ToArray(typeof(ERPStructureMetadata)));
				writer.AddFunction(function);
				Console.WriteLine("proxy method for {0}", function.Name);
			}

			// Relative name, so the file lands in the extensions folder made current above.
			writer.Save(AgentName + ".dll");
			Environment.CurrentDirectory = current;
			Console.WriteLine("wrote {0}", Path.Combine(_extensions, AgentName + ".dll"));
		}

		static ConfigParameterCollection Parameters()
		{
			ConfigParameterCollection parameters = new ConfigParameterCollection();
			parameters.Add(new ConfigParameter("characterSet", "include [A-Z]"));
			parameters.Add(new ConfigParameter("iterationDepthCount", "1"));
			return parameters;
		}

		static TypeDescriptionCollection Types()
		{
			TypeDescriptionCollection types = new TypeDescriptionCollection();
			types.Add(new TypeDescription("user"));
			return types;
		}

		/// <summary>
		/// The engine's import: the checkpoint is kept between runs in customdata.xml.
		/// </summary>
		static void Import(bool full)
		{
			string customDataFile = Path.Combine(_work, "customdata.xml");
			// With no saved file the checkpoint starts empty; the agent updates it by ref and it
			// is written back after every import, full or delta.
			string customData = File.Exists(customDataFile) ? File.ReadAllText(customDataFile) : string.Empty;
			string importFile = Path.Combine(_work, full ? "full-import.txt" : "delta-import.txt");

			IMAExtensibleFileImport agent = new SAPMA();
			agent.GenerateImportFile(importFile, Host, User, Password, Parameters(), full, Types(), ref customData);
			File.WriteAllText(customDataFile, customData);
			Console.WriteLine("wrote {0}:", importFile);
			Console.Write(File.ReadAllText(importFile));
			Console.WriteLine("customData: {0}", customData);
		}

		/// <summary>
		/// The engine's export of entries from a file: each line is
		/// "add|replace|delete objecttype attribute=value ...". An attribute that the configuration's
		/// schema declares multi-valued takes each value it is given on the line.
		/// </summary>
		static void Export(string inputFile)
		{
			XmlDocument config = new XmlDocument();
			config.Load(Path.Combine(_extensions, AgentName + ".xml"));
			IMAExtensibleCallExport agent = new SAPMA();
			agent.BeginExport(Host, User, Password, Parameters(), Types());
			try
			{
				foreach (string line in File.ReadAllLines(inputFile))
				{
					string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					// A line needs at least an operation and an object type; comment lines
					// starting with "#" are skipped.
					if (words.Length < 2 || words[0].StartsWith("#"))
					{
						continue;
					}

					// The multi-valued names come from the configuration's schema, so the entry
					// knows which attributes collect lists.
					CSEntry entry = new CSEntry(words[1], MultivaluedAttributes(config, words[1]));
					ArrayList changed = new ArrayList();
					for (int i = 2; i < words.Length; i++)
					{
						// The split stops at the first '=', so a value may itself contain '='. For
						// example, "note=a=b" gives name "note" and value "a=b".
						string[] pair = words[i].Split(new char[] { '=' }, 2);
						if (entry[pair[0]].IsMultivalued)
						{
							entry[pair[0]].Values.Add(pair[1]);
						}
						else
						{
							entry[pair[0]].Value = pair[1];
						}
						// Each attribute is listed once as changed, even with several values. For
						// example, "mail=a mail=b" adds both values to the entry but only one
						// "mail" to the changed list.
						if (!changed.Contains(pair[0]))
						{
							changed.Add(pair[0]);
						}
					}

					// The try is per line, so a failing entry is reported and later lines are
					// still exported.
					try
					{
						// Enum.Parse ignores case here, so "Add" and "add" both work; a word that
						// names no ModificationType throws and is reported for that line.
						agent.ExportEntry((ModificationType)Enum.Parse(typeof(ModificationType), words[0], true), (string[])changed.ToArray(typeof(string)), entry);
						Console.WriteLine("{0}: exported", line);
					}
					catch (Exception ex)
					{
						Console.WriteLine("{0}: {1}: {2}", line, ex.GetType().Name, ex.Message);
					}
				}
			}
			finally
			{
				// EndExport runs even if reading the file fails after BeginExport succeeded.
				agent.EndExport();
			}
		}

		/// <summary>
		/// The engine's password management: sets a user's password.
		/// </summary>
		static void SetPassword(string userName, string newPassword)
		{
			IMAPasswordManagement agent = new SAPMA();
			agent.BeginConnectionToServer(Host, User, Password);
			Console.WriteLine("security level: {0}", agent.GetConnectionSecurityLevel());
			try
			{
				// Only the anchor attribute is set; its name comes from the configuration's user
				// type.
				CSEntry entry = new CSEntry("user");
				entry[AnchorAttribute()].Value = userName;
				agent.SetPassword(entry, newPassword);
				Console.WriteLine("password of {0} set", userName);
			}
			finally
			{
				agent.EndConnectionToServer();
			}
		}

		static string[] MultivaluedAttributes(XmlDocument config, string objectType)
		{
			ArrayList names = new ArrayList();
			// The object type is placed straight into the XPath; a type with no match, or no
			// multi-valued attributes, gives an empty array.
			foreach (XmlAttribute name in config.SelectNodes("/config/csObjectTypes/csObjectType[@name='" + objectType + "']/schemaAttributes/schemaAttribute[@multivalue='true']/@name"))
			{
				names.Add(name.Value);
			}
			return (string[])names.ToArray(typeof(string));
		}

		static string AnchorAttribute()
		{
			XmlDocument config = new XmlDocument();
			config.Load(Path.Combine(_extensions, AgentName + ".xml"));
			// A configuration without a user type or its anchor makes SelectSingleNode return
			// null, and reading Value then throws.
			return config.SelectSingleNode("/config/csObjectTypes/csObjectType[@name='user']/@anchor").Value;
		}
	}
}
