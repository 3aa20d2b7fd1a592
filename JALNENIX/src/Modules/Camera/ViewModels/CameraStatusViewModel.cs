/*
 * View model with only an empty parameterless constructor.
 */
namespace JALNENIX.Modules.Camera.ViewModels
{
    public class CameraStatusViewModel
    {
        public CameraStatusViewModel()
        {
            
        }        
    }
}
