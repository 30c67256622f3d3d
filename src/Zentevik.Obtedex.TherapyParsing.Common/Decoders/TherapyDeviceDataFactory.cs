using System;
using System.Linq;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Events;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Statistics.SessionSummary;

namespace Zentevik.Obtedex.TherapyParsing.Common.Decoders
{
    /// <summary>
    /// Builds the statistics of sessions whose download holds no trend record of its own.
    /// </summary>
    public static class TherapyDeviceDataFactory
    {
        /// <summary>
        /// Adds to each classic session a trend summary computed from its events.
        /// </summary>
        public static void GenerateClassicTrendSummaries(TherapySessions therapySessions)
        {
            GenerateTrendSummaries(therapySessions);
        }

        /// <summary>
        /// Adds to each Synchrony session a trend summary computed from its events.
        /// </summary>
        public static void GenerateSynchronyTrendSummaries(TherapySessions therapySessions)
        {
            GenerateTrendSummaries(therapySessions);
        }

        /// <summary>
        /// Sets the minute ventilation (L/min) of each session's ventilator trend summary:
        /// average breath rate times average exhaled tidal volume (mL) / 1000.
        /// </summary>
        public static void GenerateMinuteVentForVentilator(TherapySessions therapySessions)
        {
            foreach (TherapySession therapySession in therapySessions)
            {
                foreach (VentilatorTrendSummary summary in therapySession.Statistics.OfType<VentilatorTrendSummary>())
                {
                    summary.MinuteVentilation = summary.AvgBreathRate * summary.AvgExhaledTidal / 1000F;
                }
            }
        }

        /// <summary>
        /// Adds to each session a SleepTrendSummary of its own events: the indices as events
        /// per hour of the session, the minutes of variable breathing and large leak from those
        /// events' durations, the leak from its leak values and the average of its pressure changes.
        /// </summary>
        private static void GenerateTrendSummaries(TherapySessions therapySessions)
        {
            foreach (TherapySession therapySession in therapySessions)
            {
                SleepTrendSummary summary = new SleepTrendSummary(therapySession.TherapyMode);
                TherapyEvent[] therapyEvents = therapySession.EventLog.OfType<TherapyEvent>().ToArray();
                float[] leaks = therapySession.EventLog.OfType<FlowEvent>().Where(e => e.Type == FlowEventType.Leak).Select(e => e.Value).ToArray();
                float[] pressures = therapySession.EventLog.OfType<PressureChangeEvent>().Select(e => e.Pressure).ToArray();
                double hours = therapySession.Duration.TotalHours;

                Func<TherapyEventType, float> perHour = type => hours > 0 ? (float)(therapyEvents.Count(e => e.Type == type) / hours) : 0F;
                Func<TherapyEventType, TimeSpan> totalDuration = type => TimeSpan.FromTicks(therapyEvents.Where(e => e.Type == type).Sum(e => e.Duration.Ticks));

                summary.ApneaIndex = perHour(TherapyEventType.ObstructiveApnea);
                summary.HypopneaIndex = perHour(TherapyEventType.Hypopnea);
                summary.FlowLimitationIndex = perHour(TherapyEventType.FlowLimitation);
                summary.SevereSnoringIndex = perHour(TherapyEventType.Snore);
                summary.NRAHIndex = perHour(TherapyEventType.NonRespondingApneaHypopnea);
                summary.MinutesVarBreathing = totalDuration(TherapyEventType.ElevatedPeriodicBreathing);
                summary.MinutesLargeLeak = totalDuration(TherapyEventType.LargeLeak);

                if (leaks.Length > 0)
                {
                    summary.AvgLeak = leaks.Average();
                    summary.MaxLeak = leaks.Max();
                }

                if (pressures.Length > 0)
                {
                    summary.AveragePressure = pressures.Average();
                }

                therapySession.AddStatistics(summary);
            }
        }
    }
}
