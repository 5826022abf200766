/*
 * Keeps one shared LiteDatabase per database name for the whole process, reached through a lazily
 * created singleton. getDB opens a database on its first request and returns the same instance
 * afterwards, all under one lock. When the WebDAV server flag is set, the constructor starts a
 * background loop that checkpoints every open database about every 30 seconds. Dispose stops that
 * loop and waits for it to end; only then does it checkpoint, dispose and clear the connections,
 * so the loop is no longer running when they are closed.
 */
using LiteDB;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Threading;
using AlsaRel.util;

namespace AlsaRel.Server.LiteDBProperty
{
    public class LiteDBConnectionManager : IDisposable
    {
        /// <summary>
        /// Lazy&lt;T&gt; with a factory uses thread-safe execution by default, so only one instance
        /// is built even if Instance is first read by several threads at once.
        /// </summary>
        private static readonly Lazy<LiteDBConnectionManager> lazy = new Lazy<LiteDBConnectionManager>(() => new LiteDBConnectionManager());

        public static LiteDBConnectionManager Instance
        {
            get
            {
                return lazy.Value;
            }
        }
        /// <summary>
        /// Keyed by the exact string passed to getDB, which is also the connection string, so two
        /// spellings of the same file get two entries. The checkpoint loop enumerates this map
        /// without taking _lock, which a ConcurrentDictionary permits.
        /// </summary>
        public  ConcurrentDictionary<string, LiteDatabase> connectionMap = new ConcurrentDictionary<string, LiteDatabase>();
        public readonly object _lock = new object();
        /// <summary>
        /// Checked with the token at the top of each loop pass; either one ends the loop.
        /// </summary>
        private bool dbCheckPointRunning = true;
        private CancellationTokenSource dbCheckPointCancelTockenSource = new CancellationTokenSource();

        private Task dbCheckPointTask;

        private bool disposedValue;

        /// <summary>
        /// Checkpointing runs in the background only in WebDAV server mode; otherwise connections
        /// are checkpointed only when they are disposed.
        /// </summary>
        public LiteDBConnectionManager()
        {
            if(Constants.USE_WEBDAV_SERVER)
            {
                StartDBCheckPointTask();
            }
            

        }

        /// <summary>
        /// Lookup and creation share one lock, so two callers asking for a new name at once cannot
        /// both open it; the second gets the first one's instance.
        /// </summary>
        public LiteDatabase getDB(string dbName)
        {
            lock (_lock)
            {
                LiteDatabase iconn = null;
                if (connectionMap.ContainsKey(dbName))
                {
                    iconn = connectionMap[dbName];
                }
                // A missing key and a stored null both lead to opening a new connection.
                if (iconn == null)
                {
                    // Opens and closes the database once before the long-lived instance is opened.
                    initDB(dbName);
                    iconn = new LiteDatabase(dbName);
                    connectionMap.TryAdd(dbName, iconn);
                }
                return iconn;
            }
           
        }


        public void StartDBCheckPointTask()
        {
            var dbCheckPointCancelTocken = dbCheckPointCancelTockenSource.Token;
            Action checkpointAction = () =>
            {
                // 30 * 1000 milliseconds, so passes start about 30 seconds apart.
                var interval = 30 * 1000;
                while (true)
                {

                    if (!dbCheckPointRunning || dbCheckPointCancelTocken.IsCancellationRequested)
                    {
                        break;
                    }

                    try
                    {
                        foreach (var connEntry in connectionMap)
                        {
                            var iconn = connEntry.Value;
                            // A failing checkpoint is swallowed per connection so the remaining
                            // databases are still checkpointed in the same pass.
                            try
                            {
                                if (iconn != null)
                                {
                                    iconn.Checkpoint();
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                         
                    }
                    catch (Exception ee)
                    {
                        Logs.error(ee.Message, ee);
                    }
                    finally
                    {
                        // The delay observes the token, so Cancel ends the wait early; WaitAny
                        // does not throw for a canceled task, and the next pass then sees the
                        // token and leaves the loop.
                        Task.WaitAny(new[] { Task.Delay(interval, dbCheckPointCancelTocken) });
                    }
                }
            };
            // Set before the task starts so the first check in the loop passes.
            dbCheckPointRunning = true;
            dbCheckPointTask = Task.Run(checkpointAction);
        }
        /// <summary>
        /// Signals the loop through both the flag and the token, then waits until the task has
        /// ended.
        /// </summary>
        public void StopDBCheckPointTask()
        {

            // Nothing to stop when the loop was never started, as when WebDAV mode is off.
            if (dbCheckPointTask == null)
            {
                return;
            }
            dbCheckPointRunning = false;
            dbCheckPointCancelTockenSource.Cancel();
            // Wait returns only after the loop has left, so the task can then be disposed.
            dbCheckPointTask.Wait();
            dbCheckPointTask.Dispose();
            // Cleared so a second call returns at the null check.
            dbCheckPointTask = null;
        }

        /// <summary>
        /// Each connection is checkpointed before it is disposed, so pending changes reach the
        /// file. A connection whose checkpoint fails is still disposed, and the next one follows.
        /// The map is empty afterwards.
        /// </summary>
        private void disposeDBConnectionMap()
        {
            foreach (var connEntry in connectionMap)
            {
                var iconn = connEntry.Value;
                try
                {
                    if (iconn != null)
                    {
                        try
                        {
                            iconn.Checkpoint();
                        }
                        finally
                        {
                            iconn.Dispose();
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            connectionMap.Clear();
        }
        /// <summary>
        /// Opens the named database and disposes it at once; LiteDB creates the file if it does not
        /// exist.
        /// </summary>
        public void initDB(string dbName)
        {
            using (var iconn = new LiteDatabase(dbName))
            { }
        }

        /// <summary>
        /// disposedValue makes repeated calls do nothing; with disposing false nothing is released,
        /// the object is only marked as disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    StopDBCheckPointTask();
                    disposeDBConnectionMap();
                }

                disposedValue = true;
            }
        }


        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを 'Dispose(bool disposing)' メソッドに記述します
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
