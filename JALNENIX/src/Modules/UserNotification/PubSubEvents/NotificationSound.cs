/*
 * Names the sounds played for camera, printer, USB and image download events.
 */
namespace JALNENIX.Modules.UserNotification.PubSubEvents
{
    public enum NotificationSound
    {
        CameraConnected,
        CameraDisconnected,
        PrinterConnected,
        PrinterDisconnected,
        USBInsert,
        USBTransferComplete,
        ImageDownloading,
    }
}
