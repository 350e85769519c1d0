/*
 * Holds one named profile and its ProfileTemplate list, stored as lists in Profiles.json and
 * DefaultProfiles.json.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ElmeZa.UI.Driver.Profiles
{
    public class ProfileConfig
    {
        [JsonProperty("ProfileName")]
        public string profileName { get; set; }

        [JsonProperty("Templates")]
        public List<ProfileTemplate> templates { get; set; }

        /// <summary>
        /// Non-null defaults keep absent keys from leaving templates null.
        /// </summary>
        public ProfileConfig()
        {
            profileName = string.Empty;
            templates = new List<ProfileTemplate>();
        }
    }
}
