// Stand-in for the Akavache package (not served here): the SQLite-file cache behind
// BlobCache.LocalMachine. One table, key -> JSON text; values always go in as SQL parameters.
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;

namespace Akavache.Sqlite3
{
    public class SQLitePersistentBlobCache : IBlobCache
    {
        private readonly string connectionString;

        public SQLitePersistentBlobCache(string databaseFile)
        {
            connectionString = new SqliteConnectionStringBuilder
            {
                DataSource = databaseFile,
                Mode = SqliteOpenMode.ReadWriteCreate,
            }.ToString();

            using (var connection = Open())
            using (var command = connection.CreateCommand())
            {
                command.CommandText =
                    "CREATE TABLE IF NOT EXISTS Objects (Key TEXT PRIMARY KEY NOT NULL, Json TEXT NOT NULL)";
                command.ExecuteNonQuery();
            }
        }

        public IObservable<T> GetObject<T>(string key)
        {
            return Run(() =>
            {
                using (var connection = Open())
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT Json FROM Objects WHERE Key = $key";
                    command.Parameters.AddWithValue("$key", key);
                    var json = command.ExecuteScalar() as string;
                    if (json == null)
                        throw new KeyNotFoundException($"The given key '{key}' was not present in the cache.");
                    return JsonConvert.DeserializeObject<T>(json);
                }
            });
        }

        /// <summary>
        /// Entries in this stub never expire. Akavache's InsertObject accepts an optional absolute
        /// expiration, after which the key reads as missing.
        /// </summary>
        public IObservable<Unit> InsertObject<T>(string key, T value)
        {
            return Run(() =>
            {
                var json = JsonConvert.SerializeObject(value);
                using (var connection = Open())
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "INSERT OR REPLACE INTO Objects (Key, Json) VALUES ($key, $json)";
                    command.Parameters.AddWithValue("$key", key);
                    command.Parameters.AddWithValue("$json", json);
                    command.ExecuteNonQuery();
                }
                return Unit.Default;
            });
        }

        public IObservable<Unit> Invalidate(string key)
        {
            return Run(() =>
            {
                using (var connection = Open())
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "DELETE FROM Objects WHERE Key = $key";
                    command.Parameters.AddWithValue("$key", key);
                    command.ExecuteNonQuery();
                }
                return Unit.Default;
            });
        }

        // Cold: the work runs on the thread pool each time the observable is subscribed (awaited),
        // and an exception becomes the observable's error.
        private static IObservable<T> Run<T>(Func<T> work)
        {
            return Observable.Defer(() => Observable.Start(work, Scheduler.Default));
        }

        private SqliteConnection Open()
        {
            var connection = new SqliteConnection(connectionString);
            connection.Open();
            return connection;
        }
    }
}
