namespace GarvoRia.Ftp
{
    /// <summary>Protokół testu FTP: rampy (domyślna, lżejsza, Ftp20) albo test 20-minutowy.</summary>
    public enum FtpProtocol
    {
        Ramp = 0,
        Lite,
        Ftp20,
        Test20,
    }
}
