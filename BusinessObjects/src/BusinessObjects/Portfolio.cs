using System;
using System.ComponentModel.DataAnnotations;

namespace BusinessObjects.BusinessObjects
{
    /// <summary>
    /// Represents a cryptocurrency portfolio entry wired to a meta symbol, an exchange account,
    /// or a wallet (EVM address or Bitcoin xpub/address).
    /// </summary>
    public class Portfolio : Idable
    {
        /// <summary>
        /// Which of SymbolId, AccountId or WalletAddress identifies the holding depends on Type.
        /// </summary>
        public int Id { get; set; }
        public int SymbolId { get; set; }
        public string SymbolName { get; set; }
        public int? AccountId { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The Current* values stay null until the holding has been priced or refreshed.
        /// </summary>
        public decimal? CurrentVolume { get; set; }
        public decimal? CurrentPrice { get; set; }
        public decimal? CurrentValue { get; set; }
        public decimal? CurrentPercent { get; set; }

        /// <summary>
        /// Range is only enforced by annotation-based validators; assigning the property directly
        /// does not check it, and null passes.
        /// </summary>
        [Range(0, 100, ErrorMessage = "Target percent must be between 0 and 100.")]
        public decimal? TargetPercent { get; set; }
        public PortfolioType Type { get; set; }
        public bool Retired { get; set; }
        /// <summary>Blockchain wallet address (EVM 0x... or Bitcoin xpub/zpub/address) used by the blockchain portfolio provider.</summary>
        public string WalletAddress { get; set; }
        public DateTime? LastUpdate { get; set; }
    }
}
