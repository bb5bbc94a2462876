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
		/// Replaces the element of that name in place, or adds it when there is none.
		/// </summary>
		protected void SetItem(string name, object item)
		{
			object current = _index[name];
			if (current == null)
			{
				Add(name, item);
				return;
			}

			List[List.IndexOf(current)] = item;
			_index[name] = item;
		}
	}
}
