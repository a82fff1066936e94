namespace GarvoRia.Ftp
{
    /// <summary>Protokół testu FTP: rampa (domyślny), lżejsza rampa albo 20 minut.</summary>
    public enum FtpProtocol
    {
        Ramp = 0,
        Lite,
        Ftp20,
    }
}
