namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Hands an already created server connection to the discovery agent.
	/// </summary>
	public interface IERPServerConnection
	{
		object GetConnection();
	}
}
