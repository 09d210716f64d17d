/*
 * Serializable lives state kept in user progress. Times are stored as raw ticks, and the
 * JsonIgnore properties rebuild DateTime values from them on read. A tick value of 0 gives
 * DateTime.MinValue.
 */
using Newtonsoft.Json;
using System;

namespace alsanor.switchcraft.application
{
    [Serializable]
    public class Lives
    {
        public int amount = 5;
        public long nextIncrementTimeTicks = 0;

        public bool isAtRiskOfLosingLife = false;
        public long timeLifeMarkedAtRiskTicks = 0;

        [JsonIgnore]
        public DateTime NextIncrementTime { get { return new DateTime(nextIncrementTimeTicks); } }

        [JsonIgnore]
        public DateTime TimeLifeMarkedAtRisk { get { return new DateTime(timeLifeMarkedAtRiskTicks); } }
    }
}
