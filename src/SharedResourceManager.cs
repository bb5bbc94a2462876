using System;
using System.Resources;
namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Summary description for SharedResourceManager.
	/// </summary>
	internal sealed class SharedResourceManager : ResourceManager
	{
        /// <summary>
        /// The resources load through CONSTANT_RESOURCE_NAME instead.
        /// </summary>
        private const string EXTERNAL_RESOURCE_FILE = "SAPMAConstants";

		//  Setup the singleton
		private static SharedResourceManager _sharedResourceMgr = new SharedResourceManager();
		private ResourceManager _resourceManager;

		private SharedResourceManager()
		{
			// The inner manager does the lookups; this class only adds the null check and the
			// newline handling.
			_resourceManager = new ResourceManager(SAPMAConstants.CONSTANT_RESOURCE_NAME, this.GetType().Assembly);
        }

		public override string GetString(string resname)
		{
			if(SAPMAUtils.IsStringSet(resname) == false)
				throw new ArgumentNullException("resname");

			// Trailing whitespace in the name is removed before lookup. A missing resource returns
			// null, as the inner manager does.
			string returnValue = _resourceManager.GetString(resname.TrimEnd(null));

			//replace "\n" to actual ("\"+"n") newline delimitier
			if (returnValue != null)
				returnValue = returnValue.Replace("\\n", "\n");

			return returnValue;
		}

		public static SharedResourceManager GetInstance()
		{
			return _sharedResourceMgr;
		}
	}
}
