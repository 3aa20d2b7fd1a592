namespace JALNENIX.Modules.User.Models
{
	/// <summary>
	/// Plain entry with no change notification. Edits after binding do not refresh the view.
	/// </summary>
	public class PrintQueueModel
	{
        public PrintStatus PrintStatusValue { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// Photo Id of image to print
		/// </summary>
		public string UserPhotoId { get; set; }
    }
}
