/*
 * Holds one choice offered to the player: a title, the path it leads to and optional user info. It
 * converts to and from a JToken for saving.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Teltedor
{
    public class StoryOption
    {
        public string title;
        public string linkPath;
        public IDictionary<string, object> userInfo;

        public StoryOption(string title, string linkPath)
        {
            this.title = title;
            this.linkPath = linkPath;
        }

        public StoryOption(JToken token)
        {
            string titleKey = "Title";
            string linkPathKey =  "LinkPath";
            // Reads the same keys that tokenOfData writes.
            title = token.ChildAsObject<string>(titleKey);
            linkPath = token.ChildAsObject<string>(linkPathKey);
            userInfo = token.ChildAsObject<IDictionary<string, object>>("UserInfo");
        }

        public JToken tokenOfData
        {
            get
            {
                JObject token = new JObject();

                token["Title"] = title;
                token["LinkPath"] = linkPath;

                // UserInfo is written only when it has entries, so a null or empty dictionary
                // leaves the key out.
                if (userInfo != null && userInfo.Count > 0)
                    token["UserInfo"] = JToken.FromObject(userInfo);
                return token;
            }
        }

        public override string ToString()
        {
            return "StoryOption: \"" + title + "\" -> " + linkPath;
        }
    }
}
