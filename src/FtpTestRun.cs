namespace GarvoRia
{
    /// <summary>Trwający test FTP.</summary>
    public static class FtpTestRun
    {
        public static bool Active;
    }
}
