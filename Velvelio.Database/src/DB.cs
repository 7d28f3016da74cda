using System;
using System.Collections.Concurrent;

namespace Velvelio.Database
{
    public static class DB
    {
        /// <summary>
        /// Registry of aliases to factories; concurrent so registration and lookup may happen from
        /// several threads, though the default slot below is a plain static.
        /// </summary>
        private static readonly ConcurrentDictionary<string, QueryFactory> connections = new ConcurrentDictionary<string, QueryFactory>();


        /// <summary>
        /// Set by the first registration into an empty registry; stays put when later aliases are
        /// added or the default's own alias is unregistered.
        /// </summary>
        public static QueryFactory DefaultConnection { get; set; } = null;

        /// <summary>
        /// Returns a <see cref="QueryFactory" /> of a registered connection based on a connection alias.
        /// </summary>
        /// <param name="connectionName">
        /// Nullable param. If omitted, Returns the default connection. Otherwise, returns the
        /// connection defined with the given alias name.
        /// </param>
        /// <exception cref="Exception">
        /// Thrown when the given connection alias has not been registered.
        /// </exception>
        /// <returns>
        /// A <see cref="QueryFactory"/> of the given connection  alias.
        /// </returns>
        public static QueryFactory Connection(string connectionName = null)
        {

            // Null and empty both mean the default connection, so an alias can never be the empty
            // string in practice.
            if (string.IsNullOrEmpty(connectionName))
            {
                if (DefaultConnection is null)
                {
                    throw new InvalidOperationException("There is no default connection registered. Please register a connection before trying to connect to the database.");
                }
                return DefaultConnection;
            }
            else if (connections.TryGetValue(connectionName ?? "", out QueryFactory connection))
            {
                return connection;
            }
            // Reached only for a non-empty alias that is not registered.
            throw new Exception($"Unknown connection name \"{connectionName}\". Remember to register your connection with DB.RegisterConnection()");
        }

        /// <summary>
        /// Always runs on the default connection; there is no overload that takes an alias.
        /// </summary>
        public static T Transaction<T>(Func<T> callback)
        {
            return Connection().Transaction(callback);
        }

        public static void Transaction(Action callback)
        {
            Connection().Transaction(callback);
        }

        public static void RegisterConnection(string connectionAlias, QueryFactory connectionConfig)
        {

            // Removing first means re-registering the only alias empties the registry, so that
            // alias becomes the default again with the new factory.
            connections.TryRemove(connectionAlias, out _);
            
            // Only the first connection into an empty registry becomes the default; e.g.
            // registering "a" then "b" leaves "a" as default.
            if (connections.Count == 0)
            {
                DefaultConnection = connectionConfig;
            }

            // GetOrAdd keeps an existing entry if another thread added the same alias between the
            // remove and here.
            connections.GetOrAdd(connectionAlias, connectionConfig);
        }

        public static bool ConnectionIsRegistered(string connectionAlias)
        {
            return connections.ContainsKey(connectionAlias);
        }

        /// <summary>
        /// Does not clear DefaultConnection, which may still point at the removed factory.
        /// </summary>
        public static bool UnregisterConnection(string connectionAlias)
        {
            return connections.TryRemove(connectionAlias, out _);
        }
    }
}
