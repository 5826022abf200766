namespace ConfigUtil
{
    public class Dir
    {
        public string id { get; set; }
        public string path { get; set; }
        /// <summary>
        /// With useHome every user gets a folder of its own name under path.
        /// </summary>
        public bool useHome { get; set; }

        public Dir(string id, string path, bool useHome)
        {
            this.id = id;
            this.path = path;
            this.useHome = useHome;
        }
    }
}
