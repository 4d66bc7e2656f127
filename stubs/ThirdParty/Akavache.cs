// Stand-in for Akavache: a key/value cache kept as JSON files on disk, with the two
// observable fetch helpers the app uses.
using System;
using System.IO;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Akavache
{
    /// <summary>
    /// A store of JSON texts by key.
    /// </summary>
    public interface IBlobCache
    {
        /// <summary>
        /// Returns the JSON stored under key, or null when there is none or it has expired.
        /// </summary>
        string Get(string key);

        /// <summary>
        /// Stores json under key, replacing any earlier value. A null expiration never expires.
        /// </summary>
        void Insert(string key, string json, DateTimeOffset? absoluteExpiration);
    }

    public static class BlobCache
    {
        /// <summary>
        /// Names the folder under the local application data folder that holds the cache.
        /// </summary>
        public static string ApplicationName { get; set; } =
            Assembly.GetEntryAssembly()?.GetName().Name ?? "Akavache";

        public static IBlobCache UserAccount { get; set; } = new JsonFileBlobCache(
            () => Path.Combine(LocalDataFolder(), ApplicationName));

        /// <summary>
        /// The local application data folder, created if missing (without Create, GetFolderPath
        /// gives an empty string for a folder that does not exist yet).
        /// </summary>
        internal static string LocalDataFolder()
        {
            return Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
        }
    }

    /// <summary>
    /// Keeps one JSON file per key in a folder that is resolved on every call.
    /// </summary>
    public class JsonFileBlobCache : IBlobCache
    {
        private static readonly object FileLock = new object();
        private readonly Func<string> folder;

        public JsonFileBlobCache(Func<string> folder)
        {
            this.folder = folder;
        }

        public string Get(string key)
        {
            string path = PathFor(key);
            Entry entry;
            lock (FileLock)
            {
                if (!File.Exists(path))
                {
                    return null;
                }

                try
                {
                    entry = JsonConvert.DeserializeObject<Entry>(File.ReadAllText(path));
                }
                catch (JsonException)
                {
                    // A damaged file counts as missing; the next insert overwrites it.
                    return null;
                }
            }

            if (entry == null || (entry.Expires.HasValue && entry.Expires.Value <= DateTimeOffset.UtcNow))
            {
                return null;
            }

            return entry.Value;
        }

        public void Insert(string key, string json, DateTimeOffset? absoluteExpiration)
        {
            string path = PathFor(key);
            string text = JsonConvert.SerializeObject(
                new Entry { Key = key, Expires = absoluteExpiration, Value = json },
                Formatting.Indented);

            lock (FileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, text);
            }
        }

        /// <summary>
        /// The file name is a hash of the key, so any key gives a safe name.
        /// </summary>
        private string PathFor(string key)
        {
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                string name = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                return Path.Combine(folder(), name + ".json");
            }
        }

        private class Entry
        {
            public string Key { get; set; }

            public DateTimeOffset? Expires { get; set; }

            /// <summary>
            /// The value's own JSON, kept as text so it is read back exactly as written.
            /// </summary>
            public string Value { get; set; }
        }
    }

    public static class BlobCacheExtensions
    {
        /// <summary>
        /// Gives the stored value while it has not expired; otherwise runs fetch, stores its result
        /// until absoluteExpiration (never expiring when null) and gives it. A failed fetch ends the
        /// sequence with OnError.
        /// </summary>
        public static IObservable<T> GetOrFetchObject<T>(this IBlobCache cache, string key,
            Func<Task<T>> fetch, DateTimeOffset? absoluteExpiration = null)
        {
            return Observable.Create<T>(async observer =>
            {
                if (TryGetObject(cache, key, out T stored))
                {
                    observer.OnNext(stored);
                }
                else
                {
                    T fresh = await fetch().ConfigureAwait(false);
                    Store(cache, key, fresh, absoluteExpiration);
                    observer.OnNext(fresh);
                }

                observer.OnCompleted();
            }).SubscribeOn(TaskPoolScheduler.Default);
        }

        /// <summary>
        /// Gives the stored value if there is one, then runs fetch, stores its result and gives
        /// it, then completes. A failed fetch ends the sequence with OnError after any stored value.
        /// </summary>
        public static IObservable<T> GetAndFetchLatest<T>(this IBlobCache cache, string key,
            Func<Task<T>> fetch)
        {
            return Observable.Create<T>(async observer =>
            {
                if (TryGetObject(cache, key, out T stored))
                {
                    observer.OnNext(stored);
                }

                T fresh = await fetch().ConfigureAwait(false);
                Store(cache, key, fresh, null);
                observer.OnNext(fresh);
                observer.OnCompleted();
            }).SubscribeOn(TaskPoolScheduler.Default);
        }

        private static bool TryGetObject<T>(IBlobCache cache, string key, out T value)
        {
            value = default(T);
            string json = cache.Get(key);
            if (json == null)
            {
                return false;
            }

            try
            {
                value = JsonConvert.DeserializeObject<T>(json);
                return true;
            }
            catch (JsonException)
            {
                // A value that no longer reads as T is treated as missing and fetched again.
                return false;
            }
        }

        /// <summary>
        /// Serializes before the value is handed on, so later changes by observers are not stored.
        /// </summary>
        private static void Store<T>(IBlobCache cache, string key, T value, DateTimeOffset? absoluteExpiration)
        {
            cache.Insert(key, JsonConvert.SerializeObject(value), absoluteExpiration);
        }
    }
}
