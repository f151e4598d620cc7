/*
 * Describes a tradable symbol with its retired flag, an optional expiration and, for blockchain
 * assets, a contract address and network.
 */
namespace BusinessObjects.BusinessObjects;

public class Symbol : Idable
{
	public virtual int MetasymbolId { get; set; }

	public virtual string Name { get; set; }

	public virtual string Description { get; set; }

	public virtual DateTime? Expiration { get; set; }

	public virtual bool Retired { get; set; }

	public virtual int Id { get; set; }

	public virtual string? ContractAddress { get; set; }

	public virtual BlockchainNetworkType? NetworkType { get; set; }

}
