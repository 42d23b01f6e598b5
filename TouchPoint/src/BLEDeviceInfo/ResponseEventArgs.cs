using System;

namespace TouchPoint.BLEDeviceInfo
{
    /// <summary>
    /// Carries the outcome of a pairing.
    /// </summary>
    public class ResponseEventArgs : EventArgs
    {
        public PairReadResponse ResponseDetails { get; }

        public ResponseEventArgs(PairReadResponse responseDetails)
        {
            ResponseDetails = responseDetails;
        }
    }
}
