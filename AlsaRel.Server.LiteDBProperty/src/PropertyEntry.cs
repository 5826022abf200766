/*
 * One stored dead property: Id joins name and path, Value holds the element's XML.
 */
namespace AlsaRel.Server.LiteDBProperty
{
    public class PropertyEntry
    {
        public string Id { get; set; }

        public string Path { get; set; }

        public string XmlName { get; set; }

        public string Language { get; set; }

        public string Value { get; set; }
    }

}
