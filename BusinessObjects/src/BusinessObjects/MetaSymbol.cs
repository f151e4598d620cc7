/*
 * Holds one meta symbol record: its name, description, retirement flag and id, plus two score
 * symbol names, each paired with a decimal z-score, and the rolling period.
 */
namespace BusinessObjects.BusinessObjects
{
    public class MetaSymbol : Idable
    {
        public virtual string Name { get; set; }
        public virtual string Description { get; set; }
        public virtual string C1 { get; set; }
        public virtual string C2 { get; set; }
        public virtual int? Typ { get; set; }
        public virtual bool Retired { get; set; }
        public virtual int Id { get; set; }
        public virtual string BaseScoreSymbol { get; set; }
        public virtual decimal ZScoreBase { get; set; }
        public virtual string AlterScoreSymbol { get; set; }
        public virtual decimal ZScoreAlter { get; set; }
        /// <summary>
        /// A newly created instance starts at 90, so an object whose period is never set keeps that
        /// value.
        /// </summary>
        public virtual int RollingPeriod { get; set; } = 90;
    }
}
