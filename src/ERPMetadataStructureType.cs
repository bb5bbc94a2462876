namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Type of a function parameter, structure or field. The lower-case structure and table are
	/// the same values as Structure and Table, so metadata read back from the cache compares equal
	/// to metadata read from the server.
	/// </summary>
	public enum ERPMetadataStructureType
	{
		String,
		Integer,
		Numeric,
		BCD,
		Date,
		Time,
		Float,
		ByteArray,
		XString,
		Structure,
		Table,
		structure = Structure,
		table = Table
	}
}
