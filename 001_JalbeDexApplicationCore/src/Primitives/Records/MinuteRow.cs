namespace JalbeDex.ApplicationCore.Primitives.Records
{
    // минутная строка: [MinuteTsMs, LastTsMs, FirstTsMs, Price, BidVol, AskVol] — ровно как на фронте
    public struct MinuteRow
    {
        /// <summary>
        /// All timestamps are in milliseconds; Price is an int and the volumes are doubles.
        /// </summary>
        public long MinuteTsMs;
        public long LastTsMs;
        public long FirstTsMs;
        public int Price;
        public double BidVol;
        public double AskVol;
    }
}
