using Newtonsoft.Json;

namespace BusinessObjects.BusinessObjects;

/// <summary>
/// One message on the dashboard hub and the messaging servers, carried as the JSON of one text
/// frame. Type travels as its number (WsMessageType has no StringEnumConverter). Data is the
/// payload as text: the JSON of the object the type names, or a plain value such as a log key.
/// </summary>
public class WsMessage
{
    /// <summary>Required, so a JSON frame without a type is not taken for a message.</summary>
    [JsonProperty(Required = Required.Always)]
    public WsMessageType Type { get; set; }

    public string Data { get; set; }
}
