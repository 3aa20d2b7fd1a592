/*
 * Backs the image queue display. ImageSelectedCommand receives a photo id and forwards the
 * selection to the matching entry in UserService.UserPhotos. DisplayNumberImages is read straight
 * from settings on every get. When a DisplayNumberImagesEvent is published, the handler re-raises
 * that property so bindings read the current setting again.
 */
using JALNENIX.Infrastructure.PubSubEvents;
using JALNENIX.Modules.User.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Linq;

namespace JALNENIX.Modules.User.ViewModels
{
    public class ImageQueueViewModel : BindableBase
    {
        private readonly ISettingsService _settingsService;

        public IUserService UserService { get; }
        /// <summary>
        /// This value is not cached. Each read goes to the settings model, which is why a change
        /// notification is enough to refresh it.
        /// </summary>
        public int DisplayNumberImages => _settingsService.SettingsModelValue.DisplayNumberImages;

        private DelegateCommand<Guid?> _imageSelectedCommand;
        public DelegateCommand<Guid?> ImageSelectedCommand
        {
            get => _imageSelectedCommand;
            set
            {
                if (Equals(ImageSelectedCommand, value))
                {
                    return;
                }

                _imageSelectedCommand = value;
                OnPropertyChanged(() => ImageSelectedCommand);
            }
        }

        public ImageQueueViewModel(IUserService userService, ISettingsService settingsService, IEventAggregator eventAggregator)
        {
            UserService = userService;
            _settingsService = settingsService;
            ImageSelectedCommand = new DelegateCommand<Guid?>(OnImageSelectedCommandExecuted);
            eventAggregator
                .GetEvent<DisplayNumberImagesEvent>()
                .Subscribe(OnDisplayNumberImages);
        }

        /// <summary>
        /// The id is matched by comparing string forms. Only the first match is used. If nothing
        /// matches, FirstOrDefault returns null and the ?. call does nothing.
        /// </summary>
        private void OnImageSelectedCommandExecuted(Guid? obj)
        {
            UserService
                .UserPhotos
                .Where(p => p.ObjectId.ToString().Equals(obj.ToString()))
                .FirstOrDefault()?.OnImageSelected();
        }

        /// <summary>
        /// The event's payload is ignored. The property is re-read from settings instead of being
        /// taken from the event value.
        /// </summary>
        private void OnDisplayNumberImages(int value)
        {
            RaisePropertyChanged(nameof(DisplayNumberImages));
        }
    }
}
