namespace GarvoRia.Ftp
{
    /// <summary>Wynik testu FTP.</summary>
    public class FtpOutcome
    {
        public bool valid;
        public int ftpW;
        /// <summary>Best 1-minute power in W (ramp).</summary>
        public int best1MinW;
        /// <summary>Ramp minutes, or minutes done of a 20-minute test.</summary>
        public int minutes;
        public int lastStepW;
        /// <summary>20-minute average power in W.</summary>
        public int avg20W;
        public FtpProtocol protocol;

        /// <summary>A ramp test (FTP = 75 % of the best minute) rather than 20 minutes (95 %).</summary>
        public bool Ramp => protocol != FtpProtocol.Test20;
    }
}
