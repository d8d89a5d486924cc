// Stand-in for GraphUtil, the helper of the Facebook SDK's sample game: reads the player's profile,
// friends and picture URL out of Graph answers.
using System.Collections.Generic;
using Facebook.MiniJSON;

public static class GraphUtil
{
    /// <summary>The text fields of a "/me" answer (id, first_name, email, ...).</summary>
    public static Dictionary<string, string> DeserializeJSONProfile(string response)
    {
        var profile = new Dictionary<string, string>();
        var responseObject = Json.Deserialize(response) as Dictionary<string, object>;
        if (responseObject != null)
        {
            foreach (var kv in responseObject)
            {
                if (kv.Value is string)
                {
                    profile[kv.Key] = (string)kv.Value;
                }
            }
        }
        return profile;
    }

    /// <summary>The entries of the answer's "friends" edge, each a Dictionary&lt;string, object&gt;.</summary>
    public static List<object> DeserializeJSONFriends(string response)
    {
        var friends = new List<object>();
        var responseObject = Json.Deserialize(response) as Dictionary<string, object>;
        object friendsEdge;
        if (responseObject != null && responseObject.TryGetValue("friends", out friendsEdge))
        {
            object data;
            if (friendsEdge is Dictionary<string, object> && ((Dictionary<string, object>)friendsEdge).TryGetValue("data", out data))
            {
                friends.AddRange((List<object>)data);
            }
        }
        return friends;
    }

    /// <summary>picture.data.url of a user node, or null when the node has no picture.</summary>
    public static string DeserializePictureURL(object userObject)
    {
        var user = userObject as IDictionary<string, object>;
        object picture;
        if (user == null || !user.TryGetValue("picture", out picture))
        {
            return null;
        }
        var pictureData = picture as Dictionary<string, object>;
        object data;
        if (pictureData == null || !pictureData.TryGetValue("data", out data))
        {
            return null;
        }
        object url;
        return ((Dictionary<string, object>)data).TryGetValue("url", out url) ? url as string : null;
    }
}
