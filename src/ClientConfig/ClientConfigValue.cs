/*
 * Builds a tree of keyed configuration values and turns it into a JSON fragment by recursion. Leaf
 * values are rendered by the evaluation service using their culture. Nodes whose child keys are
 * all numeric become arrays, and all other nodes become objects.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace zalnera.AppHost.ClientConfig
{
    public class ClientConfigValue
    {
        private readonly EvaluationService _evaluationService;
        /// <summary>
        /// Children keep the order they were added in, which sets the order of array items and
        /// object members in the output.
        /// </summary>
        private List<ClientConfigValue> _children=new List<ClientConfigValue>();

        public ClientConfigValue(EvaluationService evaluationService, string key, string value, string culture, ClientConfigValue parent = null)
        {
            _evaluationService = evaluationService;
            Key = key;
            Value = value;
            Culture = culture;
        }

        public string Key { get; }
        public string Value { get; set; }
        public string Culture { get; set; }

        public void AddChildren(IEnumerable<ClientConfigValue> children)
        {
            _children.AddRange(children);
        }

        public IEnumerable<ClientConfigValue> Children => _children;

        /// <summary>
        /// Example: key "a" with children "0" and "1" yields "a":[v0,v1], where each item leaves
        /// out its own key.
        /// </summary>
        public string ToJsonString(bool skipKeyForArrays=false)
        {
            var sb = new StringBuilder();
            if (!skipKeyForArrays)
            {
                // Without this prefix the fragment is a bare value, which is what array items
                // need.
                sb.Append("\"" + Key + "\":");
            }

            // This check comes first because All returns true on an empty list, so a leaf would
            // otherwise print as [].
            if (_children.Count == 0)
            {
                sb.Append(_evaluationService.ParseValue(Value, Culture));
            }
            else if(_children.All(x=>_evaluationService.IsNumeric(x.Key,out decimal _)))
            {
                sb.Append("[");
                var hasPrevious = false;
                foreach (var child in _children)
                {
                    // Commas go only between items, so there is never a trailing comma.
                    if (hasPrevious)
                    {
                        sb.Append(",");
                    }

                    sb.Append(child.ToJsonString(true));
                    hasPrevious = true;
                }
                sb.Append("]");
            }
            else
            {
                sb.Append("{");
                var hasPrevious = false;
                foreach (var child in _children)
                {
                    if (hasPrevious)
                    {
                        sb.Append(",");
                    }

                    sb.Append(child.ToJsonString());
                    hasPrevious = true;
                }
                sb.Append("}");
            }

            return sb.ToString();
        }
    }
}
