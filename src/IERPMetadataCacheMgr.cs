using System;

namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Download of server metadata into a cache file, and direct access to that file.
	/// </summary>
	public interface IERPMetadataCacheMgr
	{
		event ConfigToolConstants.CacheBeginEventHandler OnBeginMetadataCaching;
		event ConfigToolConstants.CacheProgressEventHandler OnMetadataCachingProgress;
		event EventHandler OnEndMetadataCaching;

		void LoadCacheFile(string filename);
		void SaveCacheFile();
		void AddFunctionDef(ERPFunctionMetadata function, bool addIfNotExists);
		void AddStructureDef(ERPStructureMetadata structure, bool addIfNotExists);
		void AddSettings(string name, string value);
		string GetSettings(string name);
		bool IsEmpty { get; }
		bool IsSchemaValid { get; }
		string Filename { get; set; }
		bool DownloadAndCacheMetadata();
		void TruncateCacheFile();
	}
}
