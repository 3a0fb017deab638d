/*
 * Plain data classes for a list of user-defined events, where each event holds names, an id, two
 * timestamps, a subtype and a relations object whose self entry gives a type and id.
 */
using System;
using System.Net.Http;
using System.Xml.Serialization;

namespace MilestoneCommon
{
    public class UserDefinedEventList
    {
        /// <summary>
        /// Stays null until something assigns it.
        /// </summary>
        public UserDefinedEvent[] array { get; set; }
    }
    public class UserDefinedEvent
    {
        public string displayName { get; set; }
        public string id { get; set; }
        public string name { get; set; }
        public DateTime lastModified { get; set; }
        public DateTime createdDate { get; set; }
        public string subtype { get; set; }
        public Relations relations { get; set; }
    }

    public class Relations
    {
        public Self self { get; set; }
    }

    public class Self
    {
        public string type { get; set; }
        public string id { get; set; }
    }
}
