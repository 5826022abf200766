namespace ConfigUtil
{
    public class DirManager
    {
        public static DirManager Instance { get { return lazy.Value; } }

        private static readonly Lazy<DirManager> lazy = new (() => new DirManager());

        public Dictionary<string, Dir> dirs = new();

        private DirManager()
        {
        }

        /// <summary>
        /// The first entry for an id wins, as in UserManager.addUser.
        /// </summary>
        public void addDir(string id, string path, bool useHome)
        {
            if (dirs.ContainsKey(id)) return;
            dirs.Add(id, new Dir(id, path, useHome));
        }

        /// <summary>
        /// Returns null for an unknown id.
        /// </summary>
        public Dir? getDir(string id)
        {
            return id != null && dirs.TryGetValue(id, out var dir) ? dir : null;
        }
    }
}
