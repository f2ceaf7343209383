/*
 * Looks up application-level WPF resources by key, choosing device edge brushes by checking the
 * Bluetooth flag first and the legacy flag second, and reads bytes or resource keys out of the
 * executing assembly. Brush and style lookups go through the current Application's resource
 * dictionary, so they need a running Application. Styles are cached in a static dictionary on
 * first request. The ResourceExists overloads turn a Uri or a string into a lowercase comparison
 * against the keys that GetResourcePaths enumerates from the assembly's compiled resource set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace ObreFen.WPF
{
    public static class ResourceHelper
    {
        /// <summary>
        /// The results are cast with as, so a missing key or a resource of another type makes the
        /// brush getters below return null.
        /// </summary>
        public static object GetResource(string name) => Application.Current.Resources[name];

        /// <summary>
        /// Bluetooth takes precedence over the legacy flag: isLegacy true with isBluetooth true
        /// still returns BluetoothBrush. The Inactive and Hover variants below use the same
        /// precedence with prefixed keys.
        /// </summary>
        public static SolidColorBrush GetDeviceEdgesBrush(bool isLegacy, bool isBluetooth) 
        {
            if (isBluetooth)
            {
                return GetResource("BluetoothBrush") as SolidColorBrush;
            }
            else
            {
                if (isLegacy)  return GetResource("V10LegacyBrush") as SolidColorBrush; 
                else           return GetResource("V11VersionBrush") as SolidColorBrush;

            }
        }

        public static SolidColorBrush GetNormalForegroundBrush() => GetResource("DefaultTextForegroundBrush") as SolidColorBrush;

        public static SolidColorBrush GetInactiveDeviceEdgesBrush(bool isLegacy, bool isBluetooth) 
        {
            if (isBluetooth)
            {
                return GetResource("InactiveBluetoothBrush") as SolidColorBrush;
            }
            else
            {
                if (isLegacy)  return GetResource("InactiveV10LegacyBrush") as SolidColorBrush;
                else           return GetResource("InactiveV11VersionBrush") as SolidColorBrush;
            }
        }

        public static SolidColorBrush GetHoverDeviceEdgesBrush(bool isLegacy, bool isBluetooth)
        {
            if (isBluetooth)
            {
                return GetResource("HoverBluetoothBrush") as SolidColorBrush;
            }
            else
            {
                if (isLegacy) return GetResource("HoverV10LegacyBrush") as SolidColorBrush;
                else return GetResource("HoverV11VersionBrush") as SolidColorBrush;
            }
        }

        /// <summary>
        /// Reads the manifest resource into a buffer sized from the stream length, or returns null
        /// when no resource has exactly that name. The using block disposes the stream on both
        /// paths.
        /// </summary>
        public static byte[] GetEmbeddedResource(string resourceName)
        {
            using (var resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (resource == null)
                {
                    return null;
                }
                var buffer = new byte[resource.Length];
                resource.Read(buffer, 0, buffer.Length);
                return buffer;
            }
        }


        /// <summary>
        /// Shared by all callers with no locking, and entries are never removed or refreshed, so a
        /// style replaced in the resources after its first lookup keeps returning the cached
        /// instance.
        /// </summary>
        static Dictionary<string, Style> _resourceStyleCache = new Dictionary<string, Style>();

        public static Style GetStyle(string key)
        {
            if (_resourceStyleCache.ContainsKey(key))
            {
                return _resourceStyleCache[key];
            }
            else
            {
                // FindResource throws when the key is missing, so nothing is cached in that case;
                // a resource that is not a Style is cached as null.
                var res = Application.Current.FindResource(key) as Style;
                _resourceStyleCache.Add(key, res);
                return res;
            }
        }

        public static bool ResourceExists(this Uri uri)
        {
             // Only the path of the Uri is compared, without scheme, authority or leading slash.
             var path = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString;
             return ResourceExists(path.TrimStart('/'));
        }
        public static bool ResourceExists(this string resourcePath)
        {
            return ResourceExists(Assembly.GetExecutingAssembly(), resourcePath);
        }

        /// <summary>
        /// The path is lowercased before comparing, so only keys stored in lowercase can match.
        /// Contains enumerates GetResourcePaths, which loads the resource set again on every call.
        /// </summary>
        public static bool ResourceExists(Assembly assembly, string resourcePath)
            => GetResourcePaths(assembly).Contains(resourcePath.ToLowerInvariant());

        /// <summary>
        /// Keys come from the resource set named after the assembly plus .g, where WPF stores
        /// compiled XAML and resource files. Because this is an iterator, nothing loads until
        /// enumeration starts, and the finally block runs when enumeration ends or the enumerator
        /// is disposed.
        /// </summary>
        public static IEnumerable<object> GetResourcePaths(Assembly assembly)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            var resources = assembly.GetName().Name + ".g";

            var resourceManager = new ResourceManager(resources, assembly);

            try
            {
                // createIfNotExists and tryParents are both true, so a culture without its own set
                // falls back through parent cultures to the neutral resources.
                var resourceSet = resourceManager.GetResourceSet(culture, true, true);

                foreach (System.Collections.DictionaryEntry resource in resourceSet)
                {
                    yield return resource.Key;
                }
            }
            finally
            {
                resourceManager.ReleaseAllResources();
            }
        }
    }
}
