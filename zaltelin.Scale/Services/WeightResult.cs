/*
 * Carries one decoded scale reading with its status flags and the raw frame as hex text.
 */
namespace zaltelin.Scale.Services
{
    public class WeightResult
    {
        public bool IsSucced { get; set; }
        /// <summary>
        /// Null when the weight text could not be parsed or the frame reports overweight or
        /// underweight.
        /// </summary>
        public decimal? Weight { get; set; }
        public string RawMessage { get; set; }
        public bool Overweight { get; set; }
        public bool Underweight { get; set; }
        public bool Zero { get; set; }
        public bool Net { get; set; }
        public bool Bt { get; set; }
        public bool Minus { get; set; }
        public bool Stable { get; set; }

        /// <summary>
        /// Overweight and underweight take priority over the reading. Otherwise the flags print as
        /// 1 or 0, and a null Weight prints as empty.
        /// </summary>
        public override string ToString()
        {
            if (Overweight)
            {
                return "Pomost przeciążony";
            }
            else if (Underweight)
            {
                return "Pomost niedociążony";
            }

            return $"Waga: {Weight}, Z:{(Zero ? 1 : 0)} N:{(Net ? 1 : 0)} Bt:{(Bt ? 1 : 0)} M:{(Minus ? 1 : 0)} S:{(Stable ? 1 : 0)} MSG:'{RawMessage}'";
        }
    }
}
