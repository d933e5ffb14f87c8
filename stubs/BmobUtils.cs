// Stand-in for the Bmob cloud (cannot be had here): each table is a list of rows in bmob.json under
// persistentDataPath, answered as the cloud's REST API does ({"results":[rows]}), a frame later.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using MiniJSON;
using UnityEngine;

namespace engine.utils.bmob.utils
{
    public static class BmobUtils
    {
        static string FilePath => Path.Combine(Application.persistentDataPath, "bmob.json");

        static JsonObject Load() => File.Exists(FilePath) ? JsonNode.Parse(File.ReadAllText(FilePath)).AsObject() : new JsonObject();

        static JsonArray Table(JsonObject db, string table) => (db[table] ??= new JsonArray()).AsArray();

        static IEnumerable<JsonObject> Rows(string table) => Table(Load(), table).Select(r => r.AsObject());

        static string Results(IEnumerable<JsonNode> rows) => new JsonObject { ["results"] = new JsonArray(rows.ToArray()) }.ToJsonString();

        public static IEnumerator Insert(string table, string json, Action<Dictionary<string, object>> callback)
        {
            yield return null;
            JsonObject db = Load();
            JsonObject row = JsonNode.Parse(json).AsObject();
            row["objectId"] = Guid.NewGuid().ToString("N").Substring(0, 10);
            Table(db, table).Add(row);
            File.WriteAllText(FilePath, db.ToJsonString());
            callback((Dictionary<string, object>)Json.Deserialize(row.ToJsonString()));
        }

        public static IEnumerator Update(string table, string objectId, string json, Action<string, string> callback)
        {
            yield return null;
            JsonObject db = Load();
            JsonObject row = Table(db, table).Select(r => r.AsObject()).FirstOrDefault(r => (string)r["objectId"] == objectId);
            if (row == null)
            {
                callback(null, "object not found for " + objectId);
                yield break;
            }
            foreach (KeyValuePair<string, JsonNode> field in JsonNode.Parse(json).AsObject())
            {
                row[field.Key] = field.Value?.DeepClone();
            }
            File.WriteAllText(FilePath, db.ToJsonString());
            callback("{\"updatedAt\":\"" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\"}", null);
        }

        // where: {"field":value} or {"field":{"$gt" or "$lt":value}}; query: order=-a,b&count=N.
        public static IEnumerator Find(string table, string where, string query, Action<string, string> callback)
        {
            yield return null;
            IEnumerable<JsonObject> rows = Rows(table);
            foreach (KeyValuePair<string, JsonNode> cond in JsonNode.Parse(where).AsObject())
            {
                // Only $gt and $lt are read. Any other operator, such as $gte or $ne, which the
                // Bmob REST API accepts, gives 0 here and drops every row.
                rows = rows.Where(r => cond.Value is JsonObject ops
                    ? ops.All(op => r[cond.Key] != null && Compare(r[cond.Key], op.Value) * (op.Key == "$gt" ? 1 : op.Key == "$lt" ? -1 : 0) > 0)
                    : JsonNode.DeepEquals(r[cond.Key], cond.Value));
            }
            Dictionary<string, string> q = query.Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1]);
            List<JsonObject> list = rows.ToList();
            string[] order = q.GetValueOrDefault("order", "").Split(',', StringSplitOptions.RemoveEmptyEntries);
            list.Sort((a, b) =>
            {
                foreach (string key in order)
                {
                    int c = Compare(a[key.TrimStart('-')], b[key.TrimStart('-')]);
                    if (c != 0)
                    {
                        return key.StartsWith("-") ? -c : c;
                    }
                }
                return 0;
            });
            callback(Results(list.Take(int.Parse(q.GetValueOrDefault("count", "100"))).Select(r => r.DeepClone())), null);
        }

        // bql: select a,b from T [where c='v']
        public static IEnumerator Sql(string bql, string values, Action<string, string> callback)
        {
            yield return null;
            // values is never read, so ? placeholders, which Bmob fills from values, stay
            // unfilled. Only select fields from T with one where c='v' string test is understood.
            Match m = Regex.Match(bql, @"select (.+) from (\w+)(?: where (\w+)='([^']*)')?");
            string[] fields = m.Groups[1].Value.Split(',');
            IEnumerable<JsonObject> rows = Rows(m.Groups[2].Value).Where(r => !m.Groups[3].Success || r[m.Groups[3].Value]?.ToString() == m.Groups[4].Value);
            callback(Results(rows.Select(r => new JsonObject(fields.Select(f => KeyValuePair.Create(f, r[f]?.DeepClone()))))), null);
        }

        static int Compare(JsonNode a, JsonNode b)
        {
            if (a is JsonValue va && va.TryGetValue(out double x) && b is JsonValue vb && vb.TryGetValue(out double y))
            {
                return x.CompareTo(y);
            }
            return string.CompareOrdinal(a?.ToString(), b?.ToString());
        }
    }
}
