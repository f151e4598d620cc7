/*
 * Generic event record with a type code, importance, time and a Params string; subclasses keep
 * their typed data serialized as JSON in Params.
 */
using System;

namespace BusinessObjects.BusinessObjects
{
    public class BaseEvent : Idable
    {
        public virtual int Id { get; set; }
        public virtual DateTime Happentime { get; set; }
        public virtual int Typ { get; set; }
        public virtual string Name { get; set; }
        public virtual short Importance { get; set; }
        public virtual bool Raised { get; set; } = false;
        public virtual string Params { get; set; }

        /// <summary>
        /// Retired is an alias for Raised, so setting either one changes the other.
        /// </summary>
        public virtual bool Retired
        {
            get => Raised;
            set => Raised = value;
        }
    }
}
