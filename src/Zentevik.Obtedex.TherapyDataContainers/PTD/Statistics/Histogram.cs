using System;
using System.Collections.Generic;

namespace Zentevik.Obtedex.TherapyDataContainers.PTD.Statistics.Histogram
{
    /// <summary>
    /// The kind of pressure a histogram row is counted at.
    /// </summary>
    public enum PressureType
    {
        Nc,
        Epr,
        Inspiratory
    }

    /// <summary>
    /// What a histogram counter counts.
    /// </summary>
    public enum HistogramCounterTypes
    {
        UseTime,
        ObstructiveApnea,
        TotalEvent,
        HypoventilationApnea,
        VibratoryIntelligentBreathing,
        Flow,
        Snore
    }

    /// <summary>
    /// A counter of a histogram row.
    /// </summary>
    public class HistogramCounterStatistic
    {
        /// <summary>
        /// The value is unsigned, so a counter can never hold a negative count.
        /// </summary>
        public HistogramCounterStatistic(HistogramCounterTypes counterType, uint value)
        {
            this.CounterType = counterType;
            this.Value = value;
        }

        public HistogramCounterTypes CounterType { get; private set; }

        public uint Value { get; private set; }
    }

    /// <summary>
    /// The counters of a histogram at one pressure.
    /// </summary>
    public class HistogramCountersAtPressure
    {
        private readonly List<HistogramCounterStatistic> counters = new List<HistogramCounterStatistic>();

        public HistogramCountersAtPressure(int pressure, PressureType pressureType)
        {
            this.Pressure = pressure;
            this.PressureType = pressureType;
        }

        public int Pressure { get; private set; }

        public PressureType PressureType { get; private set; }

        /// <summary>
        /// This is the live list, in the order counters were added. More than one counter of a type
        /// can be present.
        /// </summary>
        public IList<HistogramCounterStatistic> Counters
        {
            get { return this.counters; }
        }

        public void Add(HistogramCounterStatistic counter)
        {
            this.counters.Add(counter);
        }

        /// <summary>
        /// Gets the counter of that type, else null.
        /// </summary>
        public HistogramCounterStatistic FindCounterInHistogram(HistogramCounterTypes counterType)
        {
            // List.Find returns the first match, so with duplicate types the earliest added wins.
            // It gives null when the row has none.
            return this.counters.Find(c => c.CounterType == counterType);
        }
    }

    /// <summary>
    /// The pressure histogram of a session: its counters at each pressure.
    /// </summary>
    public class PressureHistogram : TherapyStatistic
    {
        /// <summary>
        /// Rows are kept in the order added, with no sorting or merging by pressure, so two rows
        /// may share a pressure.
        /// </summary>
        private readonly List<HistogramCountersAtPressure> countersAtPressure = new List<HistogramCountersAtPressure>();

        public PressureHistogram(DateTime startTime)
        {
            this.StartTime = startTime;
        }

        public DateTime StartTime { get; private set; }

        public IList<HistogramCountersAtPressure> CountersAtPressure
        {
            get { return this.countersAtPressure; }
        }

        /// <summary>
        /// Adds a row; null, the parse of a row with no known pressure, adds none.
        /// </summary>
        public void Add(HistogramCountersAtPressure counters)
        {
            if (counters != null)
            {
                this.countersAtPressure.Add(counters);
            }
        }
    }
}
