/*
 * Keeps a process-wide record of which thread started which, so log lines can show a chain of
 * thread ids and names. A thread calls Set, passing its parent's id, to register itself and get
 * its own id back to hand on to threads it starts. SetName, Get and GetHierarchy then look the
 * calling thread up, and Remove drops an entry when the thread ends. All access to the shared map
 * goes through one lock, and thread ids come from the platform, so nothing is recorded before
 * MNPlatform.Inst exists.
 */
using AldeLin.ViewModelController;
using System.Collections.Generic;

namespace AldeLin.Utils
{
    public class ThreadHierarchy
    {
        /// <summary>
        /// Created eagerly with the private constructor, so Inst is never null.
        /// </summary>
        private static ThreadHierarchy __Instance = new ThreadHierarchy();
        public static ThreadHierarchy Inst { get { return __Instance; } }

        /// <summary>
        /// Keyed by platform thread id; entries stay until Remove is called.
        /// </summary>
        private Dictionary<int, ThreadInfo> _ThreadInfoByThreadId = new Dictionary<int, ThreadInfo>();
        private object _Lock = new object();

        private ThreadHierarchy() { }

        public int? Set(int? parentThreadId)
        {
            return Set(parentThreadId, null);
        }

        /// <summary>
        /// Registers the calling thread, linking it to the parent only when the parent is already
        /// registered; an unknown parent id leaves it as a root. Registering the same thread again
        /// replaces its entry.
        /// </summary>
        public int? Set(int? parentThreadId, string name)
        {
            var threadId = GetThreadId();

            if (!threadId.HasValue)
                return null;

            var info = new ThreadInfo() { Id = threadId.ToString(), Name = name };

            lock (_Lock)
            {
                ThreadInfo parentInfo;
                if (parentThreadId.HasValue &&
                    _ThreadInfoByThreadId.TryGetValue(parentThreadId.Value, out parentInfo))
                {
                    info.ParentInfo = parentInfo;
                }

                _ThreadInfoByThreadId[threadId.Value] = info;
            }

            return threadId.Value;
        }

        /// <summary>
        /// Only fills in a missing name, so a name given to Set or an earlier SetName is kept.
        /// </summary>
        public void SetName(string name)
        {
            var threadId = GetThreadId();

            if (!threadId.HasValue)
                return;

            lock (_Lock)
            {
                ThreadInfo info;
                if (_ThreadInfoByThreadId.TryGetValue(threadId.Value, out info) &&
                    info.Name == null)
                {
                    info.Name = name;
                }
            }
        }

        public ThreadInfo Get()
        {
            var threadId = GetThreadId();

            if (!threadId.HasValue)
                return null;

            return Get(threadId.Value);
        }

        public ThreadInfo Get(int threadId)
        {
            lock (_Lock)
            {
                ThreadInfo info;
                if (_ThreadInfoByThreadId.TryGetValue(threadId, out info))
                    return info;

                return null;
            }
        }

        /// <summary>
        /// Falls back to the bare thread id when the thread was never registered, and returns null
        /// only when no platform is available.
        /// </summary>
        public string GetHierarchy()
        {
            var threadId = GetThreadId();

            if (!threadId.HasValue)
                return null;

            lock (_Lock)
            {
                ThreadInfo info;
                if (_ThreadInfoByThreadId.TryGetValue(threadId.Value, out info))
                    return info.Hierarchy;

                return threadId.ToString();
            }
        }

        public void Remove(int? threadId)
        {
            if (!threadId.HasValue)
                return;

            lock (_Lock)
            {
                _ThreadInfoByThreadId.Remove(threadId.Value);
            }
        }

        /// <summary>
        /// Returns null until MNPlatform.Inst is set, which every public method treats as nothing
        /// to do.
        /// </summary>
        private static int? GetThreadId()
        {
            var mnPlatform = MNPlatform.Inst;
            if (mnPlatform == null)
                return null;

            return mnPlatform.ThreadFunctions.GetThreadId();
        }
    }

    public class ThreadInfo
    {
        private string _Hierarchy;

        public string Id { get; set; }
        public string Name { get; set; }
        public ThreadInfo ParentInfo { get; set; }

        /// <summary>
        /// Computed on first read and cached, so later changes to Name or ParentInfo are not
        /// reflected in it.
        /// </summary>
        public string Hierarchy
        {
            get
            {
                if (_Hierarchy == null)
                {
                    _Hierarchy = GetHierarchy(null, this);
                }

                return _Hierarchy;
            }
        }

        /// <summary>
        /// Walks up the parents, putting each ancestor in front, so the root comes first. For
        /// example, a thread "worker" with id 12 whose unnamed parent has id 5 gives "worker_12",
        /// then "5, worker_12".
        /// </summary>
        private static string GetHierarchy(string hierarchy, ThreadInfo info)
        {
            var str = info.Name == null ? info.Id : (info.Name + "_" + info.Id);
            if (hierarchy == null)
            {
                hierarchy = str;
            }
            else
            {
                hierarchy = str + ", " + hierarchy;
            }

            if (info.ParentInfo != null)
            {
                return GetHierarchy(hierarchy, info.ParentInfo);
            }
            else
            {
                return hierarchy;
            }
        }
    }
}
