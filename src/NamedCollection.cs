using System;
using System.Collections;

namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Base of the configuration collections that are looked up by name. Elements keep document
	/// order for enumeration; a name that is not there gives null.
	/// </summary>
	public abstract class NamedCollection : CollectionBase
	{
		private Hashtable _index = new Hashtable();

		internal void Add(string name, object item)
		{
			_index.Add(name, item);
			List.Add(item);
		}

		protected object GetItem(string name)
		{
			return _index[name];
		}

		/// <summary>
		/// Replaces the element of that name in place.
		/// </summary>
		protected void SetItem(string name, object item)
		{
			List[List.IndexOf(_index[name])] = item;
			_index[name] = item;
		}
	}
}
