using System;
using System.Collections;

namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Server details from the serverInfo section of the agent configuration: one element per
	/// child node (codePage, dateFormat, dateTimeFormat, timezone, passwordPolicy, SystemNum,
	/// Client, ...), keyed by the node name.
	/// </summary>
	public class ServerInfo
	{
		private Hashtable _serverInfoElements = new Hashtable();

		/// <summary>
		/// The elements by node name; each value is a <see cref="ServerInfoElement"/>.
		/// </summary>
		public Hashtable ServerInfoElements
		{
			get
			{
				return _serverInfoElements;
			}
		}
	}

	/// <summary>
	/// One serverInfo child node: its XML attributes by name, for example "value" and "name" of
	/// codePage, or "minLength" and "maxLength" of passwordPolicy. An absent attribute gives null.
	/// </summary>
	public class ServerInfoElement : Hashtable
	{
	}
}
