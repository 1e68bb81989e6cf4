using IMAPI2.Interop;

namespace RescueDisk.Components
{
    /// <summary>
    /// The state of a disc burn, handed from the burn worker to its progress reports.
    /// </summary>
    public class BurnData
    {
        public string uniqueRecorderId;
        public string statusMessage;
        public BURN_MEDIA_TASK task;

        public int elapsedTime;
        public int remainingTime;
        public int totalTime;

        public IMAPI_FORMAT2_DATA_WRITE_ACTION currentAction;
        public int startLba;
        public int sectorCount;
        public int lastReadLba;
        public int lastWrittenLba;
        public int totalSystemBuffer;
        public int usedSystemBuffer;
        public int freeSystemBuffer;
    }
}
