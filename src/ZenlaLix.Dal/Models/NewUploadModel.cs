namespace ZenlaLix.Dal.Models
{
    /// <summary>
    /// The new-upload part of the cloud service's upload request.
    /// </summary>
    public class NewUploadModel
    {
    }
}
