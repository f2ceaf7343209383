/*
 * Gives the updater its update folder path and can create that folder first.
 */
using ObreFen.Common;
using System.IO;


namespace ObreFen.Updater
{
    class PathManager
    {

        public static string GetObrefenUpdateDirectory(bool createIfNotExists)
        {
            if (createIfNotExists)
            {
                // Creating a folder that already exists is harmless, so this check only skips a
                // needless call.
                if (!Directory.Exists(PathManagerVariables.LocalApplicationUpdateDirectory))
                    Directory.CreateDirectory(PathManagerVariables.LocalApplicationUpdateDirectory);
            }
            return PathManagerVariables.LocalApplicationUpdateDirectory;
        }


    }
}
