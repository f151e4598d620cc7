/*
 * Event subclass for news releases that stores the actual, forecast and previous values and a
 * parse time as JSON in the inherited Params. The constructor stamps the News type code, and each
 * property setter reserializes all four values into Params. FromBaseEvent rebuilds an instance
 * from a stored event by copying its fields, then reads the four values back from Params without
 * triggering the setters.
 */
using System;
using Newtonsoft.Json;

namespace BusinessObjects.BusinessObjects
{
    public class NewsEventInfo : BaseEvent
    {
        /// <summary>
        /// FromBaseEvent's object initializer runs after this constructor, so there Typ is
        /// overwritten with the source event's Typ.
        /// </summary>
        public NewsEventInfo()
        {
            Typ = (int)EventType.News;
        }

        private string _actualval;
        public virtual string Actualval
        {
            get => _actualval;
            set 
            {
                _actualval = value;
                UpdateParams();
            }
        }

        private string _forecastval;
        public virtual string Forecastval
        {
            get => _forecastval;
            set
            {
                _forecastval = value;
                UpdateParams();
            }
        }

        private string _previousval;
        public virtual string Previousval
        {
            get => _previousval;
            set
            {
                _previousval = value;
                UpdateParams();
            }
        }

        private DateTime? _parsetime;
        public virtual DateTime? Parsetime
        {
            get => _parsetime;
            set
            {
                _parsetime = value;
                UpdateParams();
            }
        }

        /// <summary>
        /// All four fields are written on every call, so setting one property keeps the others;
        /// fields never set serialize as null.
        /// </summary>
        private void UpdateParams()
        {
            var paramObj = new
            {
                Actualval = _actualval,
                Forecastval = _forecastval,
                Previousval = _previousval,
                Parsetime = _parsetime
            };
            
            Params = JsonConvert.SerializeObject(paramObj);
        }
        public static NewsEventInfo FromBaseEvent(BaseEvent baseEvent)
        {
            var newsEvent = new NewsEventInfo
            {
                Id = baseEvent.Id,
                Happentime = baseEvent.Happentime,
                Typ = baseEvent.Typ,
                Name = baseEvent.Name,
                Importance = baseEvent.Importance,
                Raised = baseEvent.Raised,
                Params = baseEvent.Params
            };

            if (!string.IsNullOrEmpty(baseEvent.Params))
            {
                // Malformed JSON is swallowed: the four values stay null while Params still holds
                // the raw text copied from the source event.
                try
                {
                    // Deserialize using anonymous type
                    var paramObj = JsonConvert.DeserializeAnonymousType(baseEvent.Params, new
                    {
                        Actualval = "",
                        Forecastval = "",
                        Previousval = "",
                        Parsetime = (DateTime?)null
                    });
                    
                    if (paramObj != null)
                    {
                        // The fields are written directly, bypassing the setters, so Params
                        // keeps the copied text.
                        newsEvent._actualval = paramObj.Actualval;
                        newsEvent._forecastval = paramObj.Forecastval;
                        newsEvent._previousval = paramObj.Previousval;
                        newsEvent._parsetime = paramObj.Parsetime;
                    }
                }
                catch
                {
                    // Fallback or ignore if JSON is bad
                }
            }

            return newsEvent;
        }
    }
}
