using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace NopeMode.Shared
{
    /// <summary>
    /// A configuration holds its schedules; the list is created empty and never replaced, so
    /// callers edit it in place, and reading JSON fills it.
    /// </summary>
    [DataContract]
    public class UserConfig
    {
        private List<Schedule> _schedules = new List<Schedule>();
        [JsonObjectCreationHandling(JsonObjectCreationHandling.Populate)]
        public List<Schedule> Schedules => _schedules;

        private string _proxyProtocol = "Stable";
    }
}
