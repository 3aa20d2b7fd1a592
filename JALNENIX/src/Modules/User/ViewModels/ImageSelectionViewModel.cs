/*
 * Backs a screen where the user picks images to copy into the current session folder. The first
 * navigation parameter decides the source. A non-empty List<FileInfo> loads those files in list
 * order. An empty list switches to the session service's EzShareImageFiles instead: a sorted
 * snapshot is loaded, and its add and remove notifications are followed until navigation away.
 * Every change to ImageSelectionModels runs through the UI dispatcher, and downloaded images are
 * kept newest first by CreatedDate. IsImageSelectionActive is set while the screen is shown and
 * cleared on every way out.
 */
using JALNENIX.Infrastructure;
using JALNENIX.Modules.User.Models;
using JALNENIX.Modules.User.Services;
using JALNENIX.Services.EZShare;
using JALNENIX.Services.EZShare.Models;
using JALNENIX.Services.ImageProcessing;
using JALNENIX.Services.Logging;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace JALNENIX.Modules.User.ViewModels
{
    public class ImageSelectionViewModel : BindableBase,
        INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly IImageProcessing _imageProcessing;
        private readonly ISessionImageService _sessionImageService;
        private readonly IUserService _userService;
        private readonly ILoggerFacade _loggerFacade;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IEzAutoDownloadService _ezAutoDownloadService;
        /// <summary>
        /// Records whether the CollectionChanged handler is attached. OnNavigatedFrom uses it to
        /// detach the handler exactly once.
        /// </summary>
        private bool _watchingEzShareFiles = false;

        private ObservableCollection<ImageSelectionModel> _imageSelectionModels;

        public ObservableCollection<ImageSelectionModel> ImageSelectionModels
        {
            get => _imageSelectionModels;
            set
            {
                if (Equals(ImageSelectionModels, value))
                {
                    return;
                }

                _imageSelectionModels = value;
                OnPropertyChanged(() => ImageSelectionModels);
            }
        }
        private bool _enableUpload;
        public bool EnableUpload
        {
            get => _enableUpload;
            set
            {
                if (_enableUpload == value)
                {
                    return;
                }

                _enableUpload = value;
                OnPropertyChanged(() => EnableUpload);
            }
        }

        private DisplayNumberImagesViewModel _displayNumberImagesVM;
        public DisplayNumberImagesViewModel DisplayNumberImagesVM
        {
            get => _displayNumberImagesVM;
            set
            {
                if (Equals(_displayNumberImagesVM, value))
                {
                    return;
                }

                _displayNumberImagesVM = value;
                OnPropertyChanged(() => DisplayNumberImagesVM);
            }
        }

        public DelegateCommand UploadCommand { get; }
        public DelegateCommand BackCommand { get; }
        public DelegateCommand SelectedCommand { get; }

        #region Lock objects
        /// <summary>
        /// Held around the ordered insert in AddImage, so a position search and its Insert happen
        /// together.
        /// </summary>
        private object _lockObject = new object();
        #endregion

        public ImageSelectionViewModel(
            IRegionManager regionManager,
            IImageProcessing imageProcessing,
            ISessionImageService sessionImageService,
            IUserService userService,
            ILoggerFacade loggerFacade,
            IUserSettingsService userSettingsService,
            IEzAutoDownloadService ezAutoDownloadService,
            ISettingsService settingsService,
            IEventAggregator eventAggregator)
        {
            _regionManager = regionManager;
            _imageProcessing = imageProcessing;
            _sessionImageService = sessionImageService;
            _userService = userService;
            _loggerFacade = loggerFacade;
            _userSettingsService = userSettingsService;
            _ezAutoDownloadService = ezAutoDownloadService;

            ImageSelectionModels = new ObservableCollection<ImageSelectionModel>();
            UploadCommand = new DelegateCommand(OnUpload);
            BackCommand = new DelegateCommand(OnBack);
            SelectedCommand = new DelegateCommand(OnSelectedCommand);
            DisplayNumberImagesVM = new DisplayNumberImagesViewModel(settingsService, eventAggregator);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Cleared here and also in OnBack and OnUpload, so every exit leaves the flag false.
            _userService.IsImageSelectionActive = false;
            if (_watchingEzShareFiles)
            {
                _watchingEzShareFiles = false;
                _sessionImageService.EzShareImageFiles.CollectionChanged -= EzShareImageFiles_CollectionChanged;
            }
        }

        /// <summary>
        /// Each load is awaited before the next one starts, so USB thumbnails are added in list
        /// order.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Reset first, because this instance is reused and an earlier visit may have left the
            // flag set.
            _watchingEzShareFiles = false;
            _userService.IsImageSelectionActive = true;
            EnableUpload = false;
            // EnableUpload may already be false, in which case the setter raises nothing. The
            // explicit raise refreshes the binding either way.
            RaisePropertyChanged(nameof(EnableUpload));
            RaisePropertyChanged("DisplayNumberImages");
            DisplayNumberImagesVM.Update();

            // Removes the entries from the previous visit, since the same instance is reused.
            ImageSelectionModels.Clear();

            // At least one navigation parameter is required, and First() throws if there is none.
            // If the first value is not a List<FileInfo>, nothing is loaded.
            if (navigationContext.Parameters.First().Value is List<FileInfo> usbFiles)
            {
                if (usbFiles.Any())
                {
                    foreach (FileInfo file in usbFiles)
                    {
                        await LoadThumbnail(file);
                    }
                }
                else
                {
                    // An empty list means the images come from the EzShare download collection
                    // rather than from USB.
                    _watchingEzShareFiles = true;
                    // Subscribed before the snapshot is taken, so downloads that arrive while the
                    // initial load runs are added too, and OnNavigatedFrom during the load detaches
                    // it.
                    _sessionImageService.EzShareImageFiles.CollectionChanged += EzShareImageFiles_CollectionChanged;

                    if (_sessionImageService.EzShareImageFiles.Any())
                    {
                        // The snapshot is sorted by path, but AddImage places each entry by
                        // CreatedDate. The sort matters only for the order in which files are
                        // added.
                        var files = _sessionImageService.EzShareImageFiles.OrderBy(x => x).ToList();
                        foreach (string file in files)
                        {
                            await AddImage(file);
                        }
                    }
                }
            }
        }

        private void OnSelectedCommand()
        {
            // Upload is enabled exactly when at least one entry is selected.
            ImageSelectionModel selected = ImageSelectionModels.FirstOrDefault(x => x.IsSelected);
            EnableUpload = selected != null;
            RaisePropertyChanged(nameof(EnableUpload));
        }

        private void OnUpload()
        {
            // The list is walked from last to first. With overwrite set to true, a file already in
            // the session folder with the same name is replaced.
            foreach (ImageSelectionModel model in ImageSelectionModels.Reverse())
            {
                if (model.IsSelected)
                {
                    // The target is the session directory plus the file's name. For example,
                    // "C:\S" and "a.jpg" give "C:\S\a.jpg".
                    string targetFilename = _sessionImageService.SessionDir.FullName + "\\" + model.ImageFile.Name;
                    try
                    {
                        File.Copy(model.ImageFile.FullName, targetFilename, true);
                    }
                    catch (Exception e)
                    {
                        // A failed copy is logged and the loop moves on, so one bad file does not
                        // stop the others.
                        _loggerFacade.Error(e, "ImageSelectionViewModel::OnUpload() failed to copy " + targetFilename);
                    }
                }
            }

            _userService.IsImageSelectionActive = false;
            _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.HomeView);
        }

        private void OnBack()
        {
            _userService.IsImageSelectionActive = false;
            _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.HomeView);
        }

        private Task LoadThumbnail(FileInfo file)
        {
            // Task.Run only hops off the caller. The whole add runs on the UI thread through
            // Invoke, including the thumbnail creation, and the task completes when it is done. If
            // there is no application or dispatcher, nothing is added. Any exception is swallowed,
            // and that file is skipped.
            return Task.Run(() =>
            {
                try
                {
                    Application.Current?.Dispatcher?.Invoke(delegate
                    {
                        ImageSelectionModels.Add(new ImageSelectionModel
                        {
                            ImageFile = file,
                            Thumbnail = _imageProcessing.CreateThumbnail(file.FullName),
                            Filename = GetFilename(file)
                        });
                        // Every added image resets the user settings Timeout to now.
                        _userSettingsService.Timeout = DateTime.Now;
                    });
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Names of 20 characters or fewer are returned unchanged. Longer names keep their first 15
        /// and last 6 characters with "..." between them, which gives 24 characters. For example,
        /// "holiday_photo_number_0042.jpg" (29 characters) becomes "holiday_photo_n...42.jpg".
        /// </summary>
        private string GetFilename(FileInfo fileInfo)
        {
            string filename = fileInfo.Name;
            if (filename.Length > 20)
            {
                filename = fileInfo.Name.Substring(0, 15)
                        + "..."
                        + fileInfo.Name.Substring(fileInfo.Name.Length - 6, 6);
            }

            return filename;
        }

        /// <summary>
        /// Added items are loaded one at a time through AddImage. Removed items are matched by full
        /// path. A change with both lists, such as a replace, takes only the add branch. A reset
        /// carries neither list and changes nothing.
        /// </summary>
        private async void EzShareImageFiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (string image in e.NewItems)
                {
                    await AddImage(image);
                }
            }
            else if (e.OldItems != null)
            {
                try
                {
                    Application.Current?.Dispatcher?.Invoke(delegate
                    {
                        foreach (string image in e.OldItems)
                        {
                            // Paths that are not shown are simply ignored.
                            ImageSelectionModel item = ImageSelectionModels.FirstOrDefault(x => x.ImageFile.FullName == image);
                            if (item != null)
                            {
                                ImageSelectionModels.Remove(item);
                            }
                        }
                    });
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Uses the downloader's stored thumbnail and creation time when it knows the file.
        /// Otherwise it builds a thumbnail and stamps the current time. A file already listed, one
        /// both in the snapshot and reported by the handler, is not added twice.
        /// </summary>
        private Task AddImage(string image)
        {
            // As in LoadThumbnail, the work is marshalled onto the dispatcher. Exceptions are
            // swallowed, so a file that fails to load is silently left out.
            return Task.Run(() =>
            {
                try
                {
                    Application.Current?.Dispatcher?.Invoke(delegate
                    {
                        if (ImageSelectionModels.Any(x => x.ImageFile.FullName == image))
                            return;

                        FileInfo file = new FileInfo(image);
                        ImageSelectionModel imageModel = new ImageSelectionModel
                        {
                            ImageFile = file,
                            Filename = GetFilename(file)
                        };

                        ImageModel info = _ezAutoDownloadService.GetImage(image);
                        if (info == null)
                        {
                            imageModel.Thumbnail = _imageProcessing.CreateThumbnail(file.FullName);
                            // This fixed-width, largest-unit-first format makes ordinal string
                            // order the same as time order, which the insert below depends on.
                            imageModel.CreatedDate = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                        }
                        else
                        {
                            // A known download whose thumbnail file is missing gets one
                            // regenerated by resizing the image with a size argument of 600.
                            if (!File.Exists(info.ThumbnailFilename))
                            {
                                _imageProcessing.Resize(image, info.ThumbnailFilename, 600);
                            }
                            imageModel.Thumbnail = _imageProcessing.GetBitmapSource(info.ThumbnailFilename);
                            imageModel.CreatedDate = info.CreatedDate;
                        }

                        lock (_lockObject)
                        {
                            int index = 0;
                            for (index = 0; index < ImageSelectionModels.Count; index++)
                            {
                                // Inserts before the first entry whose date is not newer, which
                                // keeps the list newest first. For example, with dates "3", "2",
                                // "1", a new "2" compares as less than "3" at index 0 and equal to
                                // "2" at index 1. It is inserted at index 1, ahead of the older
                                // entry with the same date.
                                if (String.Compare(imageModel.CreatedDate, ImageSelectionModels[index].CreatedDate) >= 0)
                                {
                                    ImageSelectionModels.Insert(index, imageModel);
                                    break;
                                }
                            }

                            // When no insert happened, the loop ends with index equal to Count, so
                            // the new entry is the oldest and goes at the end. After an insert,
                            // Count has grown past index.
                            if (index >= ImageSelectionModels.Count)
                            {
                                ImageSelectionModels.Add(imageModel);
                            }

                            _userSettingsService.Timeout = DateTime.Now;
                        }
                    });
                }
                catch (Exception)
                {
                }
            });
        }
    }
}
