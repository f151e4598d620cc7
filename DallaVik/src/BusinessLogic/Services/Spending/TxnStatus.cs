using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BusinessLogic.Services.Spending;

/// <summary>
/// A transaction is created Posted, or Pending when it is expected but not yet certain. Confirm
/// makes a Pending one Posted and Skip makes it Skipped; Void ends a Posted or Pending one. Skipped
/// and Void are final. Only Posted transactions count in balances, overviews and suggestions.
/// Names travel in JSON.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum TxnStatus
{
    Posted,
    Pending,
    Skipped,
    Void
}
