/*
 * Keeps an MSAL token cache in a file beside the running assembly, encrypted with Windows DPAPI
 * for the current user. EnableSerialization hooks two callbacks into a cache. Before each access,
 * the file is read, decrypted and loaded. After an access that changed the cache, its contents are
 * serialized, encrypted and written back. Both callbacks share one lock.
 */
using Microsoft.Identity.Client;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace IxviVex
{
    internal static class TokenCacheHelper
    {
        /// <summary>
        /// Initializes the cache against a storage mechanism.
        /// </summary>
        /// <param name="tokenCache">recommended that each client have it's own cache instance</param>
        internal static void EnableSerialization(ITokenCache tokenCache)
        {
            // Loading before each access lets every cache operation start from the file's latest
            // contents.
            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);
        }

        /// <summary>
        /// Path to the token cache
        /// </summary>
        public static string CacheFilePath
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Saves need write access to the assembly's own directory.
                return Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), ".msalcache.bin2");
            }
        }

        /// <summary>
        /// Guards the file only among threads of this process, not against other processes.
        /// </summary>
        private static readonly object FileLock = new object();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            lock (FileLock)
            {
                // With no file yet, null is loaded. Data encrypted under another user account
                // fails to decrypt and throws.
                args.TokenCache.DeserializeMsalV3(File.Exists(CacheFilePath)
                        ? ProtectedData.Unprotect(File.ReadAllBytes(CacheFilePath),
                                                  null,
                                                  DataProtectionScope.CurrentUser)
                        : null);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // if the access operation resulted in a cache update
            if (args.HasStateChanged)
            {
                // Skipped when nothing changed, so plain lookups never rewrite the file.
                lock (FileLock)
                {
                    // reflect changesgs in the persistent store
                    File.WriteAllBytes(CacheFilePath,
                                       ProtectedData.Protect(args.TokenCache.SerializeMsalV3(),
                                                             null,
                                                             DataProtectionScope.CurrentUser)
                                      );
                }
            }
        }
    }
}
