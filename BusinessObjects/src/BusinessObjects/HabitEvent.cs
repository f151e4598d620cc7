/*
 * Event subclass that keeps a single Description inside the inherited Params field as JSON.
 * Setting Description reserializes Params. FromBaseEvent copies a stored event and reads
 * Description back out of its Params.
 */
using Newtonsoft.Json;

namespace BusinessObjects.BusinessObjects
{
    public class HabitEvent : BaseEvent
    {
        private string _description;
        public virtual string Description
        {
            get => _description;
            // Every set replaces Params with a one-property object, so any other keys previously
            // held in Params are lost.
            set
            {
                _description = value;
                UpdateParams();
            }
        }

        private void UpdateParams()
        {
            var paramObj = new
            {
                Description = _description
            };
            
            Params = JsonConvert.SerializeObject(paramObj);
        }

        /// <summary>
        /// Copies every base field, including Params verbatim, then takes Description from Params
        /// only if the JSON parses; otherwise Description stays null.
        /// </summary>
        public static HabitEvent FromBaseEvent(BaseEvent baseEvent)
        {
            var habitEvent = new HabitEvent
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
                try
                {
                    var paramObj = JsonConvert.DeserializeAnonymousType(baseEvent.Params, new
                    {
                        Description = ""
                    });
                    
                    // A literal JSON null deserializes to null, and this check leaves Description
                    // unset in that case.
                    if (paramObj != null)
                    {
                        // This assigns the backing field directly, so Params keeps the copied
                        // text.
                        habitEvent._description = paramObj.Description;
                    }
                }
                catch
                {
                }
            }

            return habitEvent;
        }
    }
}
