namespace JalbeDex.ApplicationCore.Primitives.Models.Trading
{
    public enum RealPositionSide
    {
        /// <summary>
        /// Values are stored numerically, so the 0, 1 and 2 assignments must not change.
        /// </summary>
        Short = 0, Long = 1, Both = 2 // Both для внутренних алгоритмов
    }
}
