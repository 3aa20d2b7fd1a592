/*
 * Gives the working directories of one image session: session root, original crop, preprocessed,
 * user-edited and final. It also gives observable collections of session images and EzShare file
 * names, which raise change notifications that bindings can follow.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using JALNENIX.Modules.User.Models;

namespace JALNENIX.Modules.User.Services
{
    public interface ISessionImageService
    {
        DirectoryInfo SessionDir { get; }
        DirectoryInfo OriginalCropDir { get; }
        DirectoryInfo PreProcessedDir { get; }
        DirectoryInfo UserEditedDir { get; }
        DirectoryInfo FinalDir { get; }
        ObservableCollection<SessionImage> ImageFiles { get; }
        ObservableCollection<string> EzShareImageFiles { get; }

        /// <summary>
        /// DeleteImage takes both a file path and a Guid.
        /// </summary>
        void DeleteImage(string filepath, Guid objectId);
    }
}
