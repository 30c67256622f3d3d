namespace Zentevik.Obtedex.TherapyDataContainers.PTD.Statistics
{
    /// <summary>
    /// A statistic of a therapy session: a trend summary or a histogram.
    /// </summary>
    public abstract class TherapyStatistic
    {
    }
}
