/*
 * Exposes News as a constant alias of EnumEventTypes.NewsEventType.
 */
namespace BusinessObjects.BusinessObjects;

public class EventType
{
	public const EnumEventTypes News = EnumEventTypes.NewsEventType;
}
