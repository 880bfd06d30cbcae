/*
 * Stand-in for the Firebase SDK for Unity (Firebase, Firebase.Database, Firebase.Unity.Editor) and
 * for its Realtime Database server at once: one in-memory JSON tree that every reference of
 * FirebaseDatabase.DefaultInstance shares. Writing replaces the node; as in Firebase, nulls and
 * empty objects and arrays are not stored. Answers come at once: a task's ContinueWith runs the
 * continuation right away on another thread and waits for it, as a plain continuation runs off
 * Unity's main thread; ContinueWithOnMainThread (Firebase.Extensions) runs it on the main thread.
 * An exception that a continuation throws is logged and not rethrown, as a faulted continuation
 * task is dropped in Unity. While Unreachable is set every request fails, as with no network.
 * ChildChanged on a location fires when an existing child of it changes anywhere below, not when
 * one is added or removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Firebase
{
    public class FirebaseApp
    {
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();

        internal string DatabaseUrl { get; set; }
    }
}

namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        public static void SetEditorDatabaseUrl(this FirebaseApp app, string databaseUrl)
        {
            app.DatabaseUrl = databaseUrl;
        }
    }
}

namespace Firebase.Database
{
    public class FirebaseDatabase
    {
        private static JObject tree = new JObject();
        private static readonly List<(string location, EventHandler<ChildChangedEventArgs> handler)> listeners = new List<(string, EventHandler<ChildChangedEventArgs>)>();

        public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();

        /// <summary>
        /// Host side: while set, every request fails and changes nothing.
        /// </summary>
        public static bool Unreachable;

        public DatabaseReference RootReference
        {
            get { return new DatabaseReference(new string[0]); }
        }

        /// <summary>
        /// Host side: empties the tree and drops every listener.
        /// </summary>
        public static void Clear()
        {
            tree = new JObject();
            listeners.Clear();
            Unreachable = false;
        }

        internal static void Listen(string location, EventHandler<ChildChangedEventArgs> handler, bool add)
        {
            if (add)
            {
                listeners.Add((location, handler));
            }
            else
            {
                listeners.Remove((location, handler));
            }
        }

        internal static JToken Node(string[] path)
        {
            JToken node = tree;
            foreach (string key in path)
            {
                node = (node as JObject)?[key];
            }
            return node;
        }

        /// <summary>
        /// Applies the changes as one write, then raises ChildChanged for each existing child of a
        /// listened location whose text differs.
        /// </summary>
        internal static void Write(string[] path, IEnumerable<(string[] at, JToken value)> changes)
        {
            var watched = listeners.ToArray();
            var before = watched.Select(l => Children(l.location)).ToArray();
            foreach ((string[] at, JToken value) in changes)
            {
                string[] full = path.Concat(at).ToArray();
                JObject parent = tree;
                for (int i = 0; i < full.Length - 1; i++)
                {
                    if (!(parent[full[i]] is JObject next))
                    {
                        parent[full[i]] = next = new JObject();
                    }
                    parent = next;
                }
                if (full.Length == 0)
                {
                    tree = value as JObject ?? new JObject();
                }
                else if (value == null)
                {
                    parent.Remove(full[full.Length - 1]);
                }
                else
                {
                    parent[full[full.Length - 1]] = value;
                }
            }
            tree = Prune(tree) as JObject ?? new JObject();
            for (int i = 0; i < watched.Length; i++)
            {
                Dictionary<string, string> after = Children(watched[i].location);
                foreach (KeyValuePair<string, string> child in before[i])
                {
                    if (after.TryGetValue(child.Key, out string now) && now != child.Value)
                    {
                        var reference = new DatabaseReference(watched[i].location.Split('/', StringSplitOptions.RemoveEmptyEntries));
                        watched[i].handler(reference, new ChildChangedEventArgs(new DataSnapshot(JToken.Parse(now))));
                    }
                }
            }
        }

        private static Dictionary<string, string> Children(string location)
        {
            var node = Node(location.Split('/', StringSplitOptions.RemoveEmptyEntries)) as JObject;
            return node == null ? new Dictionary<string, string>() : node.Properties().ToDictionary(p => p.Name, p => p.Value.ToString(Formatting.None));
        }

        private static JToken Prune(JToken token)
        {
            if (token is JContainer container)
            {
                foreach (JToken child in container.Children().ToList())
                {
                    JToken value = child is JProperty property ? property.Value : child;
                    if (Prune(value) == null)
                    {
                        child.Remove();
                    }
                }
                return container.HasValues ? container : null;
            }
            return token == null || token.Type == JTokenType.Null ? null : token;
        }
    }

    public class DatabaseReference
    {
        private readonly string[] path;

        internal DatabaseReference(string[] path)
        {
            this.path = path;
        }

        public event EventHandler<ChildChangedEventArgs> ChildChanged
        {
            add { FirebaseDatabase.Listen(string.Join("/", path), value, true); }
            remove { FirebaseDatabase.Listen(string.Join("/", path), value, false); }
        }

        public DatabaseReference Child(string pathString)
        {
            return new DatabaseReference(path.Concat(pathString.Split('/', StringSplitOptions.RemoveEmptyEntries)).ToArray());
        }

        public DatabaseTask<DataSnapshot> GetValueAsync()
        {
            if (FirebaseDatabase.Unreachable)
            {
                return new DatabaseTask<DataSnapshot>(null) { IsFaulted = true };
            }
            return new DatabaseTask<DataSnapshot>(new DataSnapshot(FirebaseDatabase.Node(path)?.DeepClone()));
        }

        public DatabaseTask SetRawJsonValueAsync(string jsonValue)
        {
            try
            {
                return Set(JToken.Parse(jsonValue));
            }
            catch (JsonException)
            {
                return new DatabaseTask { IsFaulted = true };
            }
        }

        public DatabaseTask SetValueAsync(object value)
        {
            return Set(value == null ? null : JToken.FromObject(value));
        }

        public DatabaseTask RemoveValueAsync()
        {
            return Set(null);
        }

        /// <summary>
        /// Writes each given child (a key or a path below this location) and leaves the others.
        /// </summary>
        public DatabaseTask UpdateChildrenAsync(IDictionary<string, object> update)
        {
            return Write(update.Select(pair => (pair.Key.Split('/', StringSplitOptions.RemoveEmptyEntries), pair.Value == null ? null : JToken.FromObject(pair.Value))).ToList());
        }

        private DatabaseTask Set(JToken value)
        {
            return Write(new[] { (new string[0], value) });
        }

        private DatabaseTask Write(IEnumerable<(string[] at, JToken value)> changes)
        {
            if (FirebaseDatabase.Unreachable)
            {
                return new DatabaseTask { IsFaulted = true };
            }
            FirebaseDatabase.Write(path, changes);
            return new DatabaseTask();
        }
    }

    public class DataSnapshot
    {
        private readonly JToken node;

        internal DataSnapshot(JToken node)
        {
            this.node = node;
        }

        /// <summary>
        /// null, string, long, double, bool, Dictionary&lt;string, object&gt; or List&lt;object&gt;.
        /// </summary>
        public object Value
        {
            get { return ToValue(node); }
        }

        public string GetRawJsonValue()
        {
            return node?.ToString(Formatting.None);
        }

        private static object ToValue(JToken token)
        {
            switch (token)
            {
                case JObject o:
                    return o.Properties().ToDictionary(p => p.Name, p => ToValue(p.Value));
                case JArray a:
                    return a.Select(ToValue).ToList();
                case JValue v:
                    return v.Value;
                default:
                    return null;
            }
        }
    }

    public class ChildChangedEventArgs : EventArgs
    {
        public ChildChangedEventArgs(DataSnapshot snapshot)
        {
            Snapshot = snapshot;
        }

        public DataSnapshot Snapshot { get; }
        public DatabaseError DatabaseError { get; }
    }

    public class DatabaseError
    {
        public string Message { get; }
    }

    public class DatabaseTask
    {
        [ThreadStatic]
        private static bool offMainThread;
        private static readonly Queue<Action> mainThreadQueue = new Queue<Action>();

        public bool IsCompleted
        {
            get { return true; }
        }

        public bool IsFaulted { get; internal set; }

        public void ContinueWith(Action<DatabaseTask> continuation)
        {
            RunOffMainThread(() => continuation(this));
        }

        protected static void RunOffMainThread(Action continuation)
        {
            var worker = new Thread(() =>
            {
                offMainThread = true;
                Run(continuation);
            });
            worker.Start();
            worker.Join();
            while (!offMainThread && mainThreadQueue.Count > 0)
            {
                Run(mainThreadQueue.Dequeue());
            }
        }

        /// <summary>
        /// Runs the continuation now on the main thread, or, from another thread, once that thread
        /// is done.
        /// </summary>
        internal static void RunOnMainThread(Action continuation)
        {
            if (offMainThread)
            {
                mainThreadQueue.Enqueue(continuation);
            }
            else
            {
                Run(continuation);
            }
        }

        private static void Run(Action continuation)
        {
            try
            {
                continuation();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public class DatabaseTask<T> : DatabaseTask
    {
        private readonly T result;

        internal DatabaseTask(T result)
        {
            this.result = result;
        }

        public T Result
        {
            get { return IsFaulted ? throw new AggregateException(new Exception("The database could not be reached.")) : result; }
        }

        public void ContinueWith(Action<DatabaseTask<T>> continuation)
        {
            RunOffMainThread(() => continuation(this));
        }
    }
}

namespace Firebase.Extensions
{
    using Firebase.Database;

    public static class TaskExtension
    {
        public static void ContinueWithOnMainThread(this DatabaseTask task, Action<DatabaseTask> continuation)
        {
            DatabaseTask.RunOnMainThread(() => continuation(task));
        }

        public static void ContinueWithOnMainThread<T>(this DatabaseTask<T> task, Action<DatabaseTask<T>> continuation)
        {
            DatabaseTask.RunOnMainThread(() => continuation(task));
        }
    }
}
