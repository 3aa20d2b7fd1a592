/*
 * Holds a bindable bool flag and two sets of four integer bounds (FaceX/Y/Width/Height and their
 * Min counterparts), and can produce a copy of itself. Each setter stores the value and raises a
 * change notification only when it differs from the stored one, so bound views refresh once per
 * real change. Copy gives a snapshot whose later edits do not touch the source object.
 */
using Prism.Mvvm;
using JALNENIX.Interfaces;

namespace JALNENIX.Modules.User.Models
{
    public class PhotoOverlay : BindableBase, IPhotoOverlay
    {
        /// <summary>
        /// To support undo in image editing code.
        /// </summary>
        public IPhotoOverlay Copy()
        {
            // MemberwiseClone copies every field. This class's own backing fields are all value
            // types, so the clone's values are independent. BindableBase's PropertyChanged
            // delegate field is copied too, so handlers attached to the source at that moment also
            // receive the clone's notifications.
            return (PhotoOverlay)this.MemberwiseClone();
        }

        private bool _ShowOverlay;
        public bool ShowOverlay
        {
            get { return _ShowOverlay; }
            set
            {
                // Equal values return early, so setting ShowOverlay from false to false raises
                // nothing, while false to true raises one notification.
                if (_ShowOverlay == value)
                    return;

                _ShowOverlay = value;
                // The name passed must match the property name, or bindings listening for
                // ShowOverlay will not refresh; the same holds for every setter below.
                OnPropertyChanged(Strings.ShowOverlay);
            }
        }

        private int _FaceHeight;
        public int FaceHeight
        {
            get { return _FaceHeight; }
            set
            {
                if (_FaceHeight == value)
                    return;

                _FaceHeight = value;
                OnPropertyChanged(Strings.FaceHeight);
            }
        }

        private int _FaceWidth;
        public int FaceWidth
        {
            get { return _FaceWidth; }
            set
            {
                if (_FaceWidth == value)
                    return;

                _FaceWidth = value;
                OnPropertyChanged(Strings.FaceWidth);
            }
        }

        private int _FaceY;
        public int FaceY
        {
            get { return _FaceY; }
            set
            {
                if (_FaceY == value)
                    return;

                _FaceY = value;
                OnPropertyChanged(Strings.FaceY);
            }
        }

        private int _FaceX;
        public int FaceX
        {
            get { return _FaceX; }
            set
            {
                if (_FaceX == value)
                    return;

                _FaceX = value;
                OnPropertyChanged(Strings.FaceX);
            }
        }

        private int _MinFaceHeight;
        public int MinFaceHeight
        {
            get { return _MinFaceHeight; }
            set
            {
                if (_MinFaceHeight == value)
                    return;

                _MinFaceHeight = value;
                OnPropertyChanged(Strings.MinFaceHeight);
            }
        }

        private int _MinFaceWidth;
        public int MinFaceWidth
        {
            get { return _MinFaceWidth; }
            set
            {
                if (_MinFaceWidth == value)
                    return;

                _MinFaceWidth = value;
                OnPropertyChanged(Strings.MinFaceWidth);
            }
        }

        private int _MinFaceY;
        public int MinFaceY
        {
            get { return _MinFaceY; }
            set
            {
                if (_MinFaceY == value)
                    return;

                _MinFaceY = value;
                OnPropertyChanged(Strings.MinFaceY);
            }
        }

        private int _MinFaceX;
        public int MinFaceX
        {
            get { return _MinFaceX; }
            set
            {
                if (_MinFaceX == value)
                    return;

                _MinFaceX = value;
                OnPropertyChanged(Strings.MinFaceX);
            }
        }
    }
}
