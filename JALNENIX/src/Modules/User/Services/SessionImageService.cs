/*
 * Sets up and tracks the working folders of an image session. The constructor empties the derived
 * folders (crop, preprocessed, edited, final, thumbnails), optionally clears the session folder,
 * and loads the session images already there into ImageFiles. Two FileSystemWatchers then keep
 * ImageFiles and EzShareImageFiles in step with files appearing and vanishing. Each collection is
 * registered for WPF collection synchronization with its own lock, which every watcher-thread
 * change takes. New session images are resized first, and DeleteImage removes an image together
 * with its derived files, matched by object id.
 */
using JALNENIX.Modules.User.Models;
using JALNENIX.Services.Extensions;
using JALNENIX.Services.ImageProcessing;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Data;

namespace JALNENIX.Modules.User.Services
{
    public class SessionImageService:ISessionImageService
    {
        private readonly IUserSettingsService _userSettingsService;
        private readonly IImageProcessing _imageProcessing;
        
        public DirectoryInfo SessionDir { get; }
        public DirectoryInfo OriginalCropDir { get; }
        public DirectoryInfo PreProcessedDir { get; }
        public DirectoryInfo UserEditedDir { get; }
        public DirectoryInfo FinalDir { get; }
        public DirectoryInfo ThumbnailsDir { get; }
        public ObservableCollection<SessionImage> ImageFiles { get; } = new ObservableCollection<SessionImage>();
        public ObservableCollection<string> EzShareImageFiles { get; } = new ObservableCollection<string>();

        /// <summary>
        /// Resolved in a field initializer, so the path is set before the constructor body
        /// enumerates and watches it.
        /// </summary>
        private string _ezShareDirectory = ResourceFileExt.GetResourceFileInfo(@"./EzShareImages").FullName;

        /// <summary>
        /// These lock objects are handed to EnableCollectionSynchronization; every change made from
        /// a background thread must hold the same lock so WPF reads stay consistent.
        /// </summary>
        private readonly object _lockObj = new object();
        private readonly object _lockEzShare = new object();

        private readonly FileSystemWatcher _watcher;
        private readonly FileSystemWatcher _ezShareWatcher;

        public SessionImageService(IUserSettingsService userSettingsService, ISettingsService settingsService, IImageProcessing imageProcessing)
        {
            _userSettingsService = userSettingsService;
            _imageProcessing = imageProcessing;
            
            // SessionDir
            SessionDir = new DirectoryInfo(_userSettingsService.SessionImageSettings.SessionDirectory);
            if (SessionDir.Exists)
            {
                // When ImageDeletion is on, top-level session files are deleted except those whose
                // extension is exactly ".mrk" in that case; subfolders are left alone.
                if (settingsService.SettingsModelValue.ImageDeletion) // settings
                {
                    foreach (var file in SessionDir.GetFiles())
                    {
                        if (file.Extension.Equals(".mrk")) continue;

                        DeleteFile(file.FullName);
                    }
                }
            }
            else
            {
                SessionDir.Create();
            }

            // OriginalCropDir
            OriginalCropDir = new DirectoryInfo(_userSettingsService.SessionImageSettings.OriginalCroppedDirectory);
            // The derived folders are always emptied of their top-level files at startup, whatever
            // the settings say.
            if (OriginalCropDir.Exists)
            {
                foreach (var file in OriginalCropDir.GetFiles())
                {
                    DeleteFile(file.FullName);
                }
            }
            else
            {
                OriginalCropDir.Create();
            }
            
            // PreProcessedDir
            PreProcessedDir = new DirectoryInfo(_userSettingsService.SessionImageSettings.PreProcessedDirectory);
            if (PreProcessedDir.Exists)
            {
                foreach (var file in PreProcessedDir.GetFiles())
                {
                    DeleteFile(file.FullName);
                }
            }
            else
            {
                PreProcessedDir.Create();
            }

            // UserEditedDir
            UserEditedDir = new DirectoryInfo(_userSettingsService.SessionImageSettings.UserEditedDirectory);
            if (UserEditedDir.Exists)
            {
                foreach (var file in UserEditedDir.GetFiles())
                {
                    DeleteFile(file.FullName);
                }
            }
            else
            {
                UserEditedDir.Create();
            }

            // FinalDir
            FinalDir = new DirectoryInfo(_userSettingsService.SessionImageSettings.FinalDirectory);
            if (FinalDir.Exists)
            {
                foreach (var file in FinalDir.GetFiles())
                {
                    DeleteFile(file.FullName);
                }
            }
            else
            {
                FinalDir.Create();
            }

            // ThumbnailsDir
            ThumbnailsDir = new DirectoryInfo(_userSettingsService.SessionImageSettings.ThumbnailsDirectory);
            if (ThumbnailsDir.Exists)
            {
                // Thumbnails are removed recursively, including any subfolders, and the folder is
                // recreated empty.
                ThumbnailsDir.Delete(true);
                ThumbnailsDir.Create();
            }
            else
            {
                ThumbnailsDir.Create();
            }

            // SessionDir
            BindingOperations.EnableCollectionSynchronization(ImageFiles, _lockObj);

            // Only top-level files are loaded at startup, although the watcher below also reports
            // files in subfolders.
            foreach (var file in Directory.EnumerateFiles(SessionDir.FullName, "*.*", SearchOption.TopDirectoryOnly))
            {
                if (IsValidImageFile(file))
                    LoadImage(file);
            }

            _watcher = new FileSystemWatcher
            {
                Path = SessionDir.FullName,
                IncludeSubdirectories = true
            };
            _watcher.Created += WatcherOnCreated;
            _watcher.Deleted += WatcherOnDeleted;
            _watcher.EnableRaisingEvents = true;

            // EzShareDir
            BindingOperations.EnableCollectionSynchronization(EzShareImageFiles, _lockEzShare);

            // Paths are listed in descending string order, so "...\IMG_0200.jpg" comes before
            // "...\IMG_0100.jpg".
            foreach(var fileName in Directory.EnumerateFiles(_ezShareDirectory, @"*.jpg", SearchOption.AllDirectories).ToList().OrderByDescending(x => x).ToList())
            {
                EzShareImageFiles.Add(fileName);
            }

            _ezShareWatcher = new FileSystemWatcher
            {
                Path = _ezShareDirectory,
                IncludeSubdirectories = true
            };
            _ezShareWatcher.Created += EzShareWatcherOnCreated;
            _ezShareWatcher.Deleted += EzShareWatcherOnDeleted;
            _ezShareWatcher.EnableRaisingEvents = true;
        }

        private void WatcherOnDeleted(object sender, FileSystemEventArgs e)
        {
            if (!IsValidImageFile(e.FullPath)) return;
            lock (_lockObj)
            {
                // Matching uses an exact, case-sensitive full path, and only the first matching
                // entry is removed.
                var image = ImageFiles.FirstOrDefault(x => x.File.FullName.Equals(e.FullPath));
                if(image != null)
                    ImageFiles.Remove(image);
            }
        }

        private void WatcherOnCreated(object sender, FileSystemEventArgs e)
        {
            // This is a case-sensitive test, so lower-case ".mrk" names go on to LoadImage and are
            // filtered there by extension.
            if (e.Name.Contains(".MRK")) return;

            // Waits until the writer has released the file before loading it, and drops the event
            // if the file disappears in the meantime.
            if (!CheckFileAccess(e.FullPath)) return;
            LoadImage(e.FullPath);
        }

        private void EzShareWatcherOnDeleted(object sender, FileSystemEventArgs e)
        {
            if (!IsValidImageFile(e.FullPath)) return;
            lock (_lockEzShare)
                EzShareImageFiles.Remove(e.FullPath);
        }

        private void EzShareWatcherOnCreated(object sender, FileSystemEventArgs e)
        {
            // A file already gone by the time the event is handled is dropped by CheckFileAccess.
            if (Directory.Exists(e.FullPath))
                return;

            // This is a case-insensitive substring test, so a name such as "a.jpg.tmp" also
            // passes.
            if (e.Name.Contains(@".jpg", StringComparison.OrdinalIgnoreCase) == false)
                return;

            if (!CheckFileAccess(e.FullPath)) return;
            lock (_lockEzShare)
                EzShareImageFiles.Add(e.FullPath);
        }

        /// <summary>
        /// Checks the file access. If the file is readonly it will be cleared otherwise it retries until the file can be opened;
        /// false when the file is gone.
        /// </summary>
        private bool CheckFileAccess(string filepath)
        {
            try
            {
                var fileInfo = new FileInfo(filepath);
                using (var stream = fileInfo.Open(FileMode.Open))
                {
                    stream.Close();
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Once read-only is cleared, the method returns true without trying to open the
                // file again.
                RemoveReadOnly(filepath);
            }
            catch (Exception)
            {
                if (!File.Exists(filepath)) return false;
                Thread.Sleep(100);
                // Retries every 100 ms for as long as the file exists and cannot be opened.
                return CheckFileAccess(filepath);
            }

            return true;
        }

        private void LoadImage(string filePath)
        {
            if (IsValidImageFile(filePath) == false)
                return;

            // Names listed in IgnoreFileNames are compared by exact file name, without the folder.
            if (_userSettingsService.SessionImageSettings.IgnoreFileNames.Contains(Path.GetFileName(filePath)))
                return;

            string newPath = filePath;

            // Files already marked "_resized.jpg" or "_rotated.jpg" (case-sensitive) skip
            // resizing, so a resized output is not resized again when its own Created event
            // arrives.
            if (!newPath.Contains("_resized.jpg") && !newPath.Contains("_rotated.jpg"))
            {
                newPath = _imageProcessing.ResizeImageFile(filePath, _userSettingsService.UserSettingsModelValue.MaxImageSize);
            }

            // When resizing returns a different path (compared case-insensitively), the original
            // is deleted and nothing is added here. Only a path returned unchanged is added to
            // ImageFiles.
            if (newPath.ToLower() != filePath.ToLower())
            {
                DeleteFile(filePath);
            }
            else
            {
                lock (_lockObj)
                    ImageFiles.Add(new SessionImage(new FileInfo(newPath)));
            }
        }

        /// <summary>
        /// Deletes the file and then every file in the five derived folders whose name contains the
        /// id in its default hyphenated form. Any exception ends the sweep silently, and the
        /// remaining folders are skipped.
        /// </summary>
        public void DeleteImage(string filepath, Guid objectId)
        {
            try
            {
                DeleteFile(filepath);

                foreach (var file in OriginalCropDir.EnumerateFiles())
                {
                    if (file.Name.Contains(objectId.ToString()))
                        DeleteFile(file.FullName);
                }

                foreach (var file in PreProcessedDir.EnumerateFiles())
                {
                    if (file.Name.Contains(objectId.ToString()))
                        DeleteFile(file.FullName);
                }

                foreach (var file in UserEditedDir.EnumerateFiles())
                {
                    if (file.Name.Contains(objectId.ToString()))
                        DeleteFile(file.FullName);
                }

                foreach (var file in FinalDir.EnumerateFiles())
                {
                    if (file.Name.Contains(objectId.ToString()))
                        DeleteFile(file.FullName);
                }

                foreach (var file in ThumbnailsDir.EnumerateFiles())
                {
                    if (file.Name.Contains(objectId.ToString()))
                        DeleteFile(file.FullName);
                }
            }
            catch (Exception)
            {
            }
        }

        private bool IsValidImageFile(string file)
        {
            // The extension is upper-cased with its leading dot, so "photo.jpg" is looked up as
            // ".JPG"; a name without an extension is looked up as "".
            var extension = Path.GetExtension(file)?.ToUpper();
            return _userSettingsService.UserSettingsModelValue.FileExt.Contains(extension);
        }

        private void DeleteFile(string filename)
        {
            try
            {
                // Read-only is cleared first because File.Delete fails on read-only files. A
                // missing file is a no-op, and failures are swallowed.
                RemoveReadOnly(filename);

                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
            }
            catch (Exception)
            {
            }
        }

        private void RemoveReadOnly(string filename)
        {
            try
            {
                var fileInfo = new FileInfo(filename);
                if (fileInfo.Exists && (fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    // Clears only the ReadOnly bit and keeps every other attribute as it was.
                    fileInfo.Attributes &= ~FileAttributes.ReadOnly;
                }

            }
            catch (Exception)
            {
            }
        }
    }
}
