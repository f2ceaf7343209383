/*
 * Keeps a pool of avatar images under one base directory plus a default image, and converts
 * between stored file names and full paths. Listing scans the directory tree for .jpg files on
 * every call. Random picks instead use a list filled on the first pick and held by each instance,
 * so it never picks up images uploaded later. Uploads are copied
 * in under a name that does not clash, and full paths come back in lower case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ObreFen.Common
{
    public abstract class AvatarHelper
    {
        public string DefaultAvatarPath
        {
            get => _defaultAvatarPath;
        }

        private readonly string _baseDirectoryPath;
        private readonly string _defaultAvatarPath;
        /// <summary>
        /// Cached per instance, so each list matches the base directory that instance was given.
        /// </summary>
        private List<string> _avatarsList;

        public AvatarHelper(string baseDirectoryPath, string defaultAvatarPath)
        {
            _baseDirectoryPath = baseDirectoryPath;
            _defaultAvatarPath = defaultAvatarPath;
        }

        /// <summary>
        ///Return list of avatarlist (absolutly path(lower))
        /// </summary>
        /// <returns>Lower absolute path</returns>
        public IList<string> GetAvatarsAvailableList()
        {
            return GetAvatarsList();
        }

        /// <summary>
        /// Return random avatar from AvatarsList
        /// </summary>
        /// <returns>Lower absolute path</returns>
        public string GetRandomAvatar()
        {
            if (_avatarsList == null)
            {
                _avatarsList = GetAvatarsList();
            }
            return RandomProvider.GetRandomItemFromList(_avatarsList);
        }

        private List<string> GetAvatarsList()
        {
            // The default avatar always comes first, so the list is never empty even when the
            // directory holds no images.
            var avatarslist = new List<string>() { DefaultAvatarPath.ToLower() };
            var avatarsInDirectory = Directory.GetFiles(_baseDirectoryPath, "*.jpg", SearchOption.AllDirectories)
                .Select(x => x.ToLower());
            avatarslist.AddRange(avatarsInDirectory);
            return avatarslist;
        }

        /// <summary>
        /// Return avatar file name 
        /// </summary>
        public string ToRelativePath(string input)
        {
            // The path below the base directory is kept, so ToAbsoluteOrDefaultPath can rebuild the
            // full path against the base directory; other inputs keep only the file name.
            var basePrefix = _baseDirectoryPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (input.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
            {
                return input.Substring(basePrefix.Length).ToLower();
            }
            return Path.GetFileName(input).ToLower();
        }

        /// <summary>
        /// Return Avatar full path (for presentation logic)
        /// </summary>
        /// <returns>Lower absolute path</returns>
        public string ToAbsoluteOrDefaultPath(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return DefaultAvatarPath;
            }

            var avatarPath = Path.Combine(_baseDirectoryPath, input);
            if (!File.Exists(avatarPath))
            {
                return DefaultAvatarPath;
            }

            return avatarPath.ToLower();
        }
        
        /// <summary>
        /// This method is copy input file to base service directory
        /// </summary>
        public string UploadImage(string inputfileName)
        {
            var fileName = Path.GetFileName(inputfileName);
            var originalFileName = fileName;

            fileName = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(originalFileName);

            var outputFileName = Path.Combine(_baseDirectoryPath, originalFileName);

            var i = 1;
            // Each retry builds the suffix from the original stem, so "cat.jpg" becomes
            // "cat(1).jpg", then "cat(2).jpg", never "cat(1)(1).jpg".
            while (File.Exists(outputFileName))
            {
                originalFileName = $"{fileName}({i}){extension}";
                outputFileName = Path.Combine(_baseDirectoryPath, originalFileName);
                i++;
            }

            // File.Copy is not asked to overwrite, but the loop above has already chosen a name
            // that does not exist.
            File.Copy(inputfileName, outputFileName);
            return outputFileName.ToLower();
        }


    }
}
