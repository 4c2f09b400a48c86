using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Controls;

namespace PhotoBook
{
    /// <summary>
    /// Holds a collection of images, images locations are being 
    /// pulled from the directory specified in Location.
    /// </summary>
    public class ImageCollection
    {
        /// <summary>
        /// Setting Location reloads at once, so Images always matches the latest Location.
        /// </summary>
        private string location;
        private ObservableCollection<string> images = new ObservableCollection<string>();

        /// <summary>
        /// Constructor
        /// </summary>
        public ImageCollection() { }

        /// <summary>
        /// List of image locations. If location has not been specifies
        /// this is empty.
        /// </summary>
        public ObservableCollection<string> Images
        {
            get
            {
                return images;
            }
        }

        /// <summary>
        /// Gets / Sets the location of folder to pull images from.
        /// </summary>
        public string Location
        {
            get
            {
                return location;
            }
            set
            {
                location = value;
                Reload();
            }
        }

        public string FirstImage
        {
            get
            {
                // Returns an empty string rather than null when no images were found.
                if (Images.Count != 0) 
                {
                    return Images[0];
                }
                else 
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Reloads the contents of the folder
        /// </summary>
        private void Reload()
        {
            // Cleared first, so a missing folder or a null location leaves the list empty instead
            // of keeping the previous images.
            images.Clear();

            if (Directory.Exists(location))
            {
                DirectoryInfo rootLocation = new DirectoryInfo(location);
                // AllDirectories makes the search recursive. Every file below the folder is
                // listed, then filtered by extension.
                FileInfo[] allFiles = rootLocation.GetFiles("*.*", SearchOption.AllDirectories);
                foreach (FileInfo file in allFiles)
                {
                    if (IsImage(file))
                        images.Add(file.FullName);
                }
            }
        }

        /// <summary>
        /// Checks the extension to tell whether the file is an image
        /// </summary>
        /// <param name="file">File</param>
        private bool IsImage(FileInfo file)
        {
            // Lowercased so ".JPG" and ".Png" also match. Other extensions such as ".jpeg" are not
            // counted.
            string extension = file.Extension.ToLower();

            if (extension == ".jpg" || extension == ".gif" || extension == ".png")
                return true;

            return false;
        }
    }
}
