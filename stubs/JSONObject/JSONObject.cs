/*
 * Stand-in for JSONObject, the third-party JSON class (global namespace) that FirebaseUserController
 * reads the groups with. It hands the parsing on to Newtonsoft.Json.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public class JSONObject
{
    private readonly JToken token;

    /// <summary>
    /// Null or empty text gives an empty object.
    /// </summary>
    public JSONObject(string text) : this(string.IsNullOrEmpty(text) ? new JObject() : JToken.Parse(text))
    {
    }

    private JSONObject(JToken token)
    {
        this.token = token;
    }

    /// <summary>
    /// An object's values in order, or an array's items.
    /// </summary>
    public List<JSONObject> list
    {
        get
        {
            IEnumerable<JToken> items = token is JObject o ? o.Properties().Select(p => p.Value) : token as JArray ?? Enumerable.Empty<JToken>();
            return items.Select(t => new JSONObject(t)).ToList();
        }
    }

    public List<string> keys
    {
        get { return token is JObject o ? o.Properties().Select(p => p.Name).ToList() : new List<string>(); }
    }

    public string str
    {
        get { return token.Type == JTokenType.String ? (string)token : null; }
    }

    public long i
    {
        get { return token.Type == JTokenType.Integer ? (long)token : 0; }
    }

    public JSONObject GetField(string name)
    {
        return token is JObject o && o.TryGetValue(name, out JToken value) ? new JSONObject(value) : null;
    }
}
