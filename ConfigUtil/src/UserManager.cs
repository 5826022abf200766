/*
 * Keeps one lazily created, in-memory table of users keyed by id, with adding, lookup, password
 * login and directory reassignment.
 */
namespace ConfigUtil
{
    public class UserManager
    {
        public static UserManager Instance { get { return lazy.Value; } }

        private static readonly Lazy<UserManager> lazy = new (() => new UserManager());


        public Dictionary<string,User> users = new();

        private UserManager()
        {
        }

        public void addUser(string id, string pw, string dirId)
        {
            // A duplicate id is ignored, so the first registration wins.
            if (users.ContainsKey(id)) return;
            users.Add(id, new User(id, pw, dirId));
        }

        public User getUser(string id)
        {
            // An unknown id throws KeyNotFoundException.
            return users[id];
        }

        public User? login(string id, string pw)
        {
            User? user = null;
            if (users.ContainsKey(id))
            {
                user = users[id];
                // Comparison is exact and case-sensitive, against the decrypted password stored in
                // User.
                if (!user.pw.Equals(pw)) return null;
            }
            // Null is returned both for an unknown id and for a wrong password.
            return user;
        }

        public void setDirectory(string id, string path)
        {
            var user = users.ContainsKey(id) ? this.getUser(id) : null;
            if (user==null) return;
            user.dirId = path;
        }
    }
}
