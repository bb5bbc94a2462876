namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Direction of a function parameter: import, export, or both (tables).
	/// </summary>
	public enum ERPMetadataDirection
	{
		Input,
		Output,
		InputOutput
	}
}
