namespace SYTANOR.Hosted.Client.Service.API.Models
{
    /// <summary>
    /// A remote desktop app offered by the server; the launcher lists only the hosted apps.
    /// </summary>
    public class RDPApp
    {
    }
}
