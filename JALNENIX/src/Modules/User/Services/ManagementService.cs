/*
 * Watches WMI for disk drives being added and for processes starting or stopping, and turns what
 * it sees into Prism events. The drive watchers run inside a background worker that loops until it
 * is cancelled, and its completion handler stops them. The process watchers are started by a
 * second worker whose work ends at once, while the watchers keep raising events. An inserted USB
 * disk is traced through partition and logical disk to a UsbDrive published as DriveInsertedEvent.
 * Starting mshta processes are killed and ending teamviewer processes are reported, both as
 * ProcessEvent.
 */
using JALNENIX.Infrastructure.Models;
using JALNENIX.Infrastructure.PubSubEvents;
using JALNENIX.Services.Logging;
using Prism.Events;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;

namespace JALNENIX.Modules.User.Services
{
    public class ManagementService:IManagementService
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILoggerFacade _loggerFacade;

        public ManagementService(IEventAggregator eventAggregator, ILoggerFacade loggerFacade)
        {
            _eventAggregator = eventAggregator;
            _loggerFacade = loggerFacade;

            _workerDrive = new BackgroundWorker();
            _workerDrive.DoWork += worker_DoWorkDrive;
            _workerDrive.RunWorkerCompleted += worker_RunWorkerCompletedDrive;
            _workerDrive.WorkerReportsProgress = false;
            _workerDrive.WorkerSupportsCancellation = true;

            _workerProcess = new BackgroundWorker();
            _workerProcess.DoWork += worker_DoWorkProcess;
            _workerProcess.WorkerReportsProgress = false;
            _workerProcess.WorkerSupportsCancellation = true;

            // WITHIN 2 makes WMI poll every 2 seconds, so an insert can be reported up to that
            // long after it happens; the event's TargetInstance is the new Win32_DiskDrive.
            _insertWatcher = new ManagementEventWatcher("SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_DiskDrive'");
            _insertWatcher.EventArrived += DeviceInsertedEvent;
           
            _removeWatcher = new ManagementEventWatcher("SELECT * FROM __InstanceDeletionEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_DiskDrive'");
            _removeWatcher.EventArrived += DeviceRemovedEvent;
            
            _processStartEvent = new ManagementEventWatcher("SELECT * FROM Win32_ProcessStartTrace");
            _processStartEvent.EventArrived += processStartEvent_EventArrived;

            _processStopEvent = new ManagementEventWatcher("SELECT * FROM Win32_ProcessStopTrace");
            _processStopEvent.EventArrived += processStopEvent_EventArrived;
        }

        private readonly ManagementEventWatcher _insertWatcher;
        private readonly ManagementEventWatcher _removeWatcher;
        private readonly ManagementEventWatcher _processStartEvent;
        private readonly ManagementEventWatcher _processStopEvent;
        
        private readonly BackgroundWorker _workerDrive;
        private readonly BackgroundWorker _workerProcess;

        private void DeviceInsertedEvent(object sender, EventArrivedEventArgs e)
        {
            // TargetInstance is the Win32_DiskDrive that was created; only its DeviceID is used to
            // find the matching USB drive below.
            var instance = (ManagementBaseObject)e.NewEvent["TargetInstance"];

            var deviceId = instance.Properties["DeviceID"].Value.ToString();

            // Only drives with InterfaceType USB are listed, so an inserted disk on another
            // interface matches nothing and publishes no event.
            var diskDrives = new ManagementObjectSearcher("select DeviceID, Model from Win32_DiskDrive where InterfaceType='USB'").Get();
            foreach (var diskDrive in diskDrives)
            {
                if (diskDrive.Properties["DeviceID"].Value.ToString() != deviceId) continue;

                // Only the first partition of the drive is used; a drive with no partition, or a
                // partition with no logical disk, is skipped without an event.
                var partition = new ManagementObjectSearcher($"associators of {{Win32_DiskDrive.DeviceID='{diskDrive["DeviceID"]}'}} where AssocClass = Win32_DiskDriveToDiskPartition").Get().Cast<ManagementObject>().FirstOrDefault();
                if (partition == null) continue;

                var logicalDisk = new ManagementObjectSearcher($"associators of {{Win32_DiskPartition.DeviceID='{partition["DeviceID"]}'}} where AssocClass= Win32_LogicalDiskToPartition").Get().Cast<ManagementObject>().FirstOrDefault();
                if (logicalDisk == null) continue;

                // The logical disk Name is the drive letter with a colon, for example "E:", and it
                // is reused here to read the label, free space and size.
                var volumeObject = new ManagementObjectSearcher($"select FreeSpace, Size, VolumeName from Win32_LogicalDisk where Name='{logicalDisk["Name"]}'").Get().Cast<ManagementObject>().First();

                var drive = new UsbDrive(logicalDisk["Name"].ToString())
                {
                    Model = diskDrive["Model"].ToString(),
                    Volume = volumeObject["VolumeName"].ToString(),
                    FreeSpace = (ulong) volumeObject["FreeSpace"],
                    Size = (ulong) volumeObject["Size"]
                };

                _eventAggregator.GetEvent<DriveInsertedEvent>().Publish(drive);
            }
        }

        private void DeviceRemovedEvent(object sender, EventArrivedEventArgs e)
        {
        }

        public void StartDriveService()
        {
            try
            {
                // RunWorkerAsync throws if the worker is still busy, so a second start while
                // running is only logged and the running loop carries on.
                _workerDrive.RunWorkerAsync();
                
            }
            catch (Exception exception)
            {
                _loggerFacade.Error(exception, "ManagementService::StartDriveService() exception");
            }
        }

        public void StopDriveService()
        {
            // This only sets CancellationPending; the DoWork loop sees it within about 200 ms and
            // exits, and the completion handler then stops both drive watchers.
            _workerDrive.CancelAsync();
        }

        private void worker_DoWorkDrive(object sender, DoWorkEventArgs e)
        {
            if (!(sender is BackgroundWorker worker)) return;

            _insertWatcher.Start();
            _removeWatcher.Start();

            // The loop keeps the worker busy so that CancelAsync has something to end; without it,
            // DoWork would return and the completion handler would stop the watchers at once.
            do
            {
                Thread.Sleep(200);
            } while (!worker.CancellationPending);

        }

        /// <summary>
        /// Runs after DoWork returns, and so after every cancellation, to stop delivery of drive
        /// events.
        /// </summary>
        private void worker_RunWorkerCompletedDrive(object sender, RunWorkerCompletedEventArgs e)
        {
            _insertWatcher.Stop();
            _removeWatcher.Stop();
        }

        private void processStartEvent_EventArrived(object sender, EventArrivedEventArgs e)
        {
            // The match is a lower-case substring test on the process name, so any name containing
            // "mshta.exe" in any case triggers it.
            if (e.NewEvent.Properties["ProcessName"].Value.ToString().ToLower().Contains("mshta.exe"))
            {
                // GetProcessesByName takes the name without ".exe". One ProcessEvent is published
                // per running instance, before that instance is killed, and none is published if
                // no instance is found.
                Process[] mshtaRunning = Process.GetProcessesByName("mshta");
                foreach (var process in mshtaRunning)
                {
                    _eventAggregator.GetEvent<ProcessEvent>().Publish(true);
                    process.Kill();
                }
                // After the first mshta start is handled, both process watchers stop, so no
                // further process events arrive until StartProcessService starts them again.
                _processStartEvent.Stop();
                _processStopEvent.Stop();
            }
        }

        private void processStopEvent_EventArrived(object sender, EventArrivedEventArgs e)
        {
            if (e.NewEvent.Properties["ProcessName"].Value.ToString().ToLower().Contains("teamviewer.exe"))
            {
                _eventAggregator.GetEvent<ProcessEvent>().Publish(true);
            }
        }

        private void worker_DoWorkProcess(object sender, DoWorkEventArgs e)
        {
            // Start returns once the WMI subscription is active, so DoWork ends here while the
            // watchers keep running; in this class they are stopped only by the mshta handler.
            _processStartEvent.Start();
            _processStopEvent.Start();
        }

        public void StartProcessService()
        {
            try
            {
                // As with the drive worker, a start while the worker is busy throws, and the
                // exception is logged rather than rethrown.
                _workerProcess.RunWorkerAsync();
            }
            catch (Exception exception)
            {
                _loggerFacade.Error(exception, "ManagementService::StartProcessService() exception");
            }
        }
    }
}
