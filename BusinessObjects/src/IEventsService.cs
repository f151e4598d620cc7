/*
 * Manages events and their types. It queries events of one type in a time range, adds, updates and
 * removes them, and fetches a day's news by symbol, minimum importance and time zone offset.
 */
using BusinessObjects.BusinessObjects;

namespace BusinessObjects;

public interface IEventsService
{
	List<BaseEvent> GetEvents(int typ, DateTime from, DateTime to);
	long AddEvent(BaseEvent ev);
	long UpdateEvent(BaseEvent ev);
	long RemoveEvent(BaseEvent ev);

	List<EventType> GetEventTypes(bool showRetired = false);
	long AddEventType(EventType eventType);
	long UpdateEventType(EventType eventType);
	bool DeleteEventType(int id);
	List<NewsEventInfo> GetTodayNews(DateTime date, string symbolStr, byte minImportance, int tzoffset = 0);
}
