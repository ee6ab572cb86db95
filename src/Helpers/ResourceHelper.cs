using Avalonia.Platform;
using System;
using System.Linq;
using System.Reflection;

namespace JalviTix.Helpers
{
    public static class ResourceHelper
    {
        /// <summary>
        /// Returns a resource stream from an embedded assembly resource.
        /// Useful for PNGs, text files and other assets.
        /// </summary>
        public static Stream GetResourceStream(string resourcePath)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();

            // Resource names use the assembly name with spaces changed to underscores, and the
            // path's slashes become dots; "Assets/logo.png" in "My App" gives
            // "My_App.Assets.logo.png".
            string assemblyName = assembly.GetName().Name!.Replace(" ", "_");

            // Convert path to dot-notation (Assembly.Resource.Path)
            string fullResourceName = $"{assemblyName}.{resourcePath.Replace("/", ".")}";

            // Returns null despite the non-null return type when no resource has that name.
            return assembly.GetManifestResourceStream(fullResourceName)!;
        }


        /// <summary>
        /// Returns a resource stream from an Avalonia Asset (used in XAML bindings).
        /// </summary>
        public static Stream GetAssetStream(string uri)
        {
            // The uri must be absolute, for example an avares URI; the caller owns and disposes
            // the stream.
            return AssetLoader.Open(new Uri(uri));           
        }


    }

}
