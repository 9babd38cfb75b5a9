// Stands in for the Prirarel cloud's storage: the JSON documents the API routes keep, in memory, by request path.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Prirarel.Cloud.StandIn
{
    public class DocumentStore
    {
        private readonly Dictionary<string, JsonNode> documents = new Dictionary<string, JsonNode>(StringComparer.OrdinalIgnoreCase);

        public JsonNode Get(string path)
        {
            lock (this.documents)
            {
                return this.documents.TryGetValue(path.TrimEnd('/'), out var document) ? document.DeepClone() : null;
            }
        }

        /// <summary>Stores the document; an object posted again keeps the members the new one leaves out.</summary>
        public void Post(string path, JsonNode document)
        {
            lock (this.documents)
            {
                path = path.TrimEnd('/');
                if (this.documents.TryGetValue(path, out var old) && old is JsonObject oldObject && document is JsonObject newObject)
                {
                    foreach (var member in newObject)
                    {
                        oldObject[member.Key] = member.Value?.DeepClone();
                    }
                }
                else
                {
                    this.documents[path] = document?.DeepClone();
                }
            }
        }

        public bool Remove(string path)
        {
            lock (this.documents)
            {
                return this.documents.Remove(path.TrimEnd('/'));
            }
        }

        /// <summary>The documents at path/{id}, or at path/{id}/leaf when a leaf is named.</summary>
        public List<JsonNode> Children(string path, string leaf = null)
        {
            var prefix = path.TrimEnd('/') + "/";
            var suffix = leaf == null ? string.Empty : "/" + leaf;
            lock (this.documents)
            {
                return this.documents
                    .Where(d => d.Key.Length > prefix.Length + suffix.Length
                                && d.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                                && d.Key.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)
                                && d.Key.IndexOf('/', prefix.Length) == (leaf == null ? -1 : d.Key.Length - suffix.Length))
                    .Select(d => d.Value?.DeepClone())
                    .ToList();
            }
        }
    }
}
