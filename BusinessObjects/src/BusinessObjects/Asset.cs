/*
 * Holds an asset's id, name, value and share-percent value.
 */
namespace BusinessObjects.BusinessObjects
{
    public class Asset
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public decimal SharePercentValue { get; set; }
        public decimal Value { get; set; }
    }
}
