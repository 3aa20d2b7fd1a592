/*
 * Holds the update endpoint URL and API key, which RemoteUpdateService fills by deserializing a
 * JSON resource file.
 */
namespace JALNENIX.Services.RemoteUpdate.Models
{
    public class RemoteUpdateModel
    {
        #region .Ctors
        public RemoteUpdateModel()
        {

        }
        #endregion

        #region Properties
        public string Url { get; set; }
        public string ApiKey { get; set; }
        #endregion
    }
}
