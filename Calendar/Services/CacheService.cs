/*
 * Wraps Akavache's local-machine blob cache in async read, store and invalidate calls keyed by
 * string. Every exception is caught, not rethrown; all but KeyNotFoundException are reported to
 * App Center Crashes.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Calendar.IServices;
using Microsoft.AppCenter.Crashes;

namespace Calendar.Services
{
    public class CacheService : ICacheService
    {
        /// <summary>
        /// Set once in the constructor; being public, it lets callers bypass this class's error
        /// handling.
        /// </summary>
        public readonly IBlobCache Cache;

        public CacheService()
        {
            Cache = BlobCache.LocalMachine;
        }

        /// <summary>
        /// key로 cache object get
        /// </summary>
        /// <typeparam name="T">가져올 object 타입</typeparam>
        /// <param name="cacheName">캐시 key</param>
        /// <returns>object</returns>
        public async Task<T> GetFromCache<T>(string cacheName)
        {
            try
            {
                var value = await Cache.GetObject<T>(cacheName);
                return value;
            }
            catch (Exception ex)
            {
                if (!(ex is KeyNotFoundException))
                {
                    Crashes.TrackError(ex);
                }
                // A missing key and a failed read both give default(T), null for references or 0
                // for int, indistinguishable from a stored default.
                return default(T);
            }
        }

        /// <summary>
        /// key에 대한 cache object 삭제
        /// </summary>
        /// <param name="cacheName">캐시 key</param>
        public async Task RemoveObjectFromCache(string cacheName)
        {
            try
            {
                // Failures are swallowed, so the returned task still completes normally.
                await Cache.Invalidate(cacheName);
            }
            catch (Exception ex)
            {
                if (!(ex is KeyNotFoundException))
                {
                    Crashes.TrackError(ex);
                }
            }
        }

        /// <summary>
        /// key로 cache object 저장
        /// </summary>
        /// <param name="cacheName">캐시 key</param>
        /// <param name="value">object</param>
        public async Task SetIntoCache<T>(string cacheName, T value)
        {
            try
            {
                // No expiration is passed, so the entry persists until invalidated.
                await Cache.InsertObject(cacheName, value);
            }
            catch (Exception ex)
            {
                if (!(ex is KeyNotFoundException))
                {
                    Crashes.TrackError(ex);
                }
            }
        }
    }
}
