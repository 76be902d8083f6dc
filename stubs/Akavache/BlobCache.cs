// Stand-in for the Akavache package (not served here): the app's cache is an IBlobCache from
// BlobCache.LocalMachine. Here that is a small SQLite file (Microsoft.Data.Sqlite) holding each
// object as JSON (Newtonsoft.Json) under its key, so it survives restarts.
using System;
using System.IO;
using System.Reactive;

namespace Akavache
{
    /// <summary>A key/object store whose calls are observables that do their work when subscribed (awaited).</summary>
    public interface IBlobCache
    {
        /// <summary>The stored object; errors with KeyNotFoundException when the key is missing.</summary>
        IObservable<T> GetObject<T>(string key);

        /// <summary>Stores (or replaces) the object under the key.</summary>
        IObservable<Unit> InsertObject<T>(string key, T value);

        /// <summary>Removes the key; a missing key is not an error.</summary>
        IObservable<Unit> Invalidate(string key);
    }

    public static class BlobCache
    {
        private static readonly object Gate = new object();
        private static string applicationName = "Akavache";
        private static IBlobCache localMachine;

        /// <summary>Names the folder the cache file goes in; set it before LocalMachine is first used.</summary>
        public static string ApplicationName
        {
            get { lock (Gate) return applicationName; }
            set { lock (Gate) applicationName = value; }
        }

        /// <summary>
        /// Created on first use over blobs.db in
        /// LocalApplicationData/ApplicationName (the folder is created).
        /// </summary>
        public static IBlobCache LocalMachine
        {
            get
            {
                lock (Gate)
                {
                    if (localMachine == null)
                    {
                        var folder = Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                            applicationName);
                        Directory.CreateDirectory(folder);
                        localMachine = new Sqlite3.SQLitePersistentBlobCache(Path.Combine(folder, "blobs.db"));
                    }
                    return localMachine;
                }
            }
        }
    }
}
