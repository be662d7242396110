/*
 * Groups three strings, Client, Site and Location, into one object.
 */
namespace ZenlaLix.Dal
{
    public class LocationPath
    {
        public string Client { get; set; }
        public string Site { get; set; }
        public string Location { get; set; }
    }
}
