// Stand-in for the Facebook Graph API behind the SDK (Facebook.Unity): a small in-memory graph of
// the player, the player's friends and the app requests, answering the Graph queries the game makes.
// It is seeded from the JSON file named by the environment variable FB_GRAPH_FILE:
//   {"player": {"id", "first_name", "name", "email", "picture"},
//    "friends": [{"id", "first_name", "name", "installed", "picture"}],
//    "requests": [{"id", "from", "to", "message", "data"}]}
// ("picture" is the picture URL, else the user has the blank silhouette picture, a PNG file written
// to the temp folder; a request's "to" defaults to the player). Without the file the graph holds a
// default player only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Facebook.MiniJSON;

namespace Facebook.Unity
{
    public class GraphUser
    {
        public string Id;
        public string FirstName;
        public string Name;
        public string Email;
        public string PictureUrl;
        /// <summary>Whether this friend uses the app: only those are listed as the player's friends.</summary>
        public bool Installed;
    }

    public class GraphAppRequest
    {
        /// <summary>The request object id, "requestId_recipientId", as the Graph gives it.</summary>
        public string Id;
        public string FromId;
        public string ToId;
        public string Message;
        public string Title;
        public string Data;
        public string ActionType;
        public string ObjectId;
        public DateTime CreatedTime;
    }

    public class FacebookGraph
    {
        public GraphUser Player = new GraphUser { Id = "100000000000001", FirstName = "Player", Name = "Player" };
        public List<GraphUser> Friends = new List<GraphUser>();
        public List<GraphAppRequest> Requests = new List<GraphAppRequest>();

        /// <summary>
        /// Request ids here count up from 1 within one run, whereas the real Graph assigns its own
        /// large numeric ids.
        /// </summary>
        long nextRequestId = 1;

        /// <summary>The graph seeded from the FB_GRAPH_FILE file, or the default player only.</summary>
        public static FacebookGraph FromEnvironment()
        {
            string path = Environment.GetEnvironmentVariable("FB_GRAPH_FILE");
            return string.IsNullOrEmpty(path) ? new FacebookGraph() : Load(File.ReadAllText(path));
        }

        public static FacebookGraph Load(string json)
        {
            var graph = new FacebookGraph();
            var root = (Dictionary<string, object>)Json.Deserialize(json);
            if (root == null)
            {
                throw new FormatException("The Facebook graph seed is not a JSON object");
            }
            object player;
            if (root.TryGetValue("player", out player))
            {
                graph.Player = ReadUser((Dictionary<string, object>)player);
            }
            object friends;
            if (root.TryGetValue("friends", out friends))
            {
                foreach (Dictionary<string, object> f in (List<object>)friends)
                {
                    graph.Friends.Add(ReadUser(f));
                }
            }
            object requests;
            if (root.TryGetValue("requests", out requests))
            {
                foreach (Dictionary<string, object> r in (List<object>)requests)
                {
                    string to = Text(r, "to") ?? graph.Player.Id;
                    // A seeded request is stamped with the load time because the seed has no time
                    // field, whereas the real Graph keeps the time the request was sent.
                    graph.Requests.Add(new GraphAppRequest
                    {
                        Id = Text(r, "id") ?? graph.NewRequestId() + "_" + to,
                        FromId = Text(r, "from"),
                        ToId = to,
                        Message = Text(r, "message"),
                        Data = Text(r, "data"),
                        CreatedTime = DateTime.UtcNow
                    });
                }
            }
            return graph;
        }

        static GraphUser ReadUser(Dictionary<string, object> d)
        {
            object installed;
            var user = new GraphUser
            {
                Id = Text(d, "id"),
                FirstName = Text(d, "first_name"),
                Name = Text(d, "name"),
                Email = Text(d, "email"),
                PictureUrl = Text(d, "picture"),
                Installed = d.TryGetValue("installed", out installed) && installed is bool && (bool)installed
            };
            user.Name = user.Name ?? user.FirstName;
            user.FirstName = user.FirstName ?? user.Name;
            return user;
        }

        static string Text(Dictionary<string, object> d, string key)
        {
            object v;
            return d.TryGetValue(key, out v) && v != null ? Convert.ToString(v, CultureInfo.InvariantCulture) : null;
        }

        public GraphUser FindUser(string id)
        {
            if (id == "me" || id == Player.Id)
            {
                return Player;
            }
            return Friends.FirstOrDefault(f => f.Id == id);
        }

        string NewRequestId()
        {
            return (nextRequestId++).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Keeps one request from the player per recipient; the answer names the request and its recipients.</summary>
        internal Result SendRequest(string message, string title, string data, string actionType, string objectId, IEnumerable<string> to)
        {
            List<string> recipients = to.ToList();
            string requestId = NewRequestId();
            foreach (string id in recipients)
            {
                Requests.Add(new GraphAppRequest
                {
                    Id = requestId + "_" + id,
                    FromId = Player.Id,
                    ToId = id,
                    Message = message,
                    Title = title,
                    Data = data,
                    ActionType = actionType,
                    ObjectId = objectId,
                    CreatedTime = DateTime.UtcNow
                });
            }
            return Result.Success(new Dictionary<string, object>
            {
                { "request", requestId },
                { "to", string.Join(",", recipients) }
            });
        }

        /// <summary>Answers a Graph query: "/me" or "/{user-id}" with fields, "/me/apprequests", DELETE "/{request-id}".</summary>
        internal Result Answer(string query, HttpMethod method)
        {
            string path = query;
            var args = new Dictionary<string, string>();
            int q = query.IndexOf('?');
            if (q >= 0)
            {
                path = query.Substring(0, q);
                foreach (string pair in query.Substring(q + 1).Split('&'))
                {
                    int eq = pair.IndexOf('=');
                    if (eq > 0)
                    {
                        args[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1));
                    }
                }
            }
            string[] parts = path.Trim('/').Split('/');

            if (method == HttpMethod.DELETE)
            {
                GraphAppRequest request = Requests.FirstOrDefault(r => r.Id == parts[0]);
                if (parts.Length != 1 || request == null)
                {
                    return Result.Failure("(#100) Unsupported delete request: " + path);
                }
                Requests.Remove(request);
                return Result.Success(new Dictionary<string, object> { { "success", true } });
            }

            GraphUser user = FindUser(parts[0]);
            if (user == null)
            {
                return Result.Failure("(#803) Some of the aliases you requested do not exist: " + parts[0]);
            }
            if (parts.Length == 2 && parts[1] == "apprequests" && user == Player)
            {
                var data = Requests.Where(r => r.ToId == Player.Id).Select(RequestNode).Cast<object>().ToList();
                return Result.Success(new Dictionary<string, object> { { "data", data } });
            }
            if (parts.Length != 1)
            {
                return Result.Failure("(#100) Unknown path components: " + path);
            }
            string fields;
            List<FieldSpec> specs = FieldSpec.ParseList(args.TryGetValue("fields", out fields) ? fields : "id,name");
            string error;
            Dictionary<string, object> node = UserNode(user, specs, out error);
            return error == null ? Result.Success(node) : Result.Failure(error);
        }

        Dictionary<string, object> UserNode(GraphUser user, List<FieldSpec> specs, out string error)
        {
            error = null;
            var node = new Dictionary<string, object>();
            foreach (FieldSpec spec in specs)
            {
                switch (spec.Name)
                {
                    case "id":
                        node["id"] = user.Id;
                        break;
                    case "first_name":
                        node["first_name"] = user.FirstName;
                        break;
                    case "name":
                        node["name"] = user.Name;
                        break;
                    case "email":
                        if (user.Email != null)
                        {
                            node["email"] = user.Email;
                        }
                        break;
                    case "picture":
                        // The real Graph serves every picture, the silhouette included, from an
                        // https address, whereas a user without a picture here gets a local file
                        // URL.
                        node["picture"] = new Dictionary<string, object>
                        {
                            {
                                "data", new Dictionary<string, object>
                                {
                                    { "height", spec.IntArg("height", 50) },
                                    { "width", spec.IntArg("width", 50) },
                                    { "is_silhouette", user.PictureUrl == null },
                                    { "url", user.PictureUrl ?? SilhouetteUrl() }
                                }
                            }
                        };
                        break;
                    case "friends" when user == Player:
                        var friends = new List<object>();
                        foreach (GraphUser friend in Friends.Where(f => f.Installed).Take(spec.IntArg("limit", 25)))
                        {
                            friends.Add(UserNode(friend, spec.Fields ?? FieldSpec.ParseList("id,name"), out error));
                            if (error != null)
                            {
                                return null;
                            }
                        }
                        // The real friends edge also carries a paging object beside data, whereas
                        // here there is only data, so a caller cannot page past the limit.
                        node["friends"] = new Dictionary<string, object> { { "data", friends } };
                        break;
                    default:
                        error = "(#100) Tried accessing nonexisting field (" + spec.Name + ")";
                        return null;
                }
            }
            return node;
        }

        /// <summary>A file URL of the blank picture given to users without one.</summary>
        static string SilhouetteUrl()
        {
            string path = Path.Combine(Path.GetTempPath(), "fb-silhouette.png");
            if (!File.Exists(path))
            {
                File.WriteAllBytes(path, new UnityEngine.Texture2D(120, 120).EncodeToPNG());
            }
            return new Uri(path).AbsoluteUri;
        }

        Dictionary<string, object> RequestNode(GraphAppRequest request)
        {
            var node = new Dictionary<string, object>
            {
                { "id", request.Id },
                { "from", Person(request.FromId) },
                { "to", Person(request.ToId) },
                { "message", request.Message },
                { "created_time", request.CreatedTime.ToString("yyyy-MM-dd'T'HH:mm:ss+0000", CultureInfo.InvariantCulture) }
            };
            if (request.Data != null)
            {
                node["data"] = request.Data;
            }
            return node;
        }

        Dictionary<string, object> Person(string id)
        {
            GraphUser user = FindUser(id);
            return new Dictionary<string, object> { { "name", user != null ? user.Name : id }, { "id", id } };
        }

        /// <summary>One requested field: its name, its modifiers (".width(120)") and its sub-fields (".fields(...)").</summary>
        class FieldSpec
        {
            public string Name;
            public Dictionary<string, string> Args = new Dictionary<string, string>();
            public List<FieldSpec> Fields;

            public int IntArg(string name, int orDefault)
            {
                string v;
                return Args.TryGetValue(name, out v) ? int.Parse(v, CultureInfo.InvariantCulture) : orDefault;
            }

            public static List<FieldSpec> ParseList(string text)
            {
                var list = new List<FieldSpec>();
                foreach (string item in SplitTopLevel(text, ','))
                {
                    List<string> parts = SplitTopLevel(item, '.');
                    var spec = new FieldSpec { Name = parts[0].Trim() };
                    foreach (string modifier in parts.Skip(1))
                    {
                        int open = modifier.IndexOf('(');
                        string name = modifier.Substring(0, open);
                        string arg = modifier.Substring(open + 1, modifier.LastIndexOf(')') - open - 1);
                        if (name == "fields")
                        {
                            spec.Fields = ParseList(arg);
                        }
                        else
                        {
                            spec.Args[name] = arg;
                        }
                    }
                    list.Add(spec);
                }
                return list;
            }

            static List<string> SplitTopLevel(string text, char separator)
            {
                var parts = new List<string>();
                int depth = 0;
                int start = 0;
                for (int i = 0; i < text.Length; i++)
                {
                    char c = text[i];
                    if (c == '(')
                    {
                        depth++;
                    }
                    else if (c == ')')
                    {
                        depth--;
                    }
                    else if (c == separator && depth == 0)
                    {
                        parts.Add(text.Substring(start, i - start));
                        start = i + 1;
                    }
                }
                parts.Add(text.Substring(start));
                return parts;
            }
        }
    }
}
