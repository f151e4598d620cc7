namespace BusinessObjects.BusinessObjects;

public class Symbol : Idable
{
	public virtual int MetasymbolId { get; set; }

	public virtual string Name { get; set; }

	public virtual string Description { get; set; }

	public virtual DateTime? Expiration { get; set; }

	public virtual bool Retired { get; set; }

	/// <summary>
	/// Declared with new, so code typed as Idable sees the base Id.
	/// </summary>
	public virtual new int Id { get; set; }

	public virtual string? ContractAddress { get; set; }

	public virtual BlockchainNetworkType? NetworkType { get; set; }

}
