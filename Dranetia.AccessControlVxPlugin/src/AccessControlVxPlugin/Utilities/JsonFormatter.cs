using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dranetia.AccessControlVxPlugin.Utilities
{
    /// <summary>
    /// Recognises JSON text in event properties and indents it for display.
    /// </summary>
    public static class JsonFormatter
    {
        /// <summary>
        /// True when the text is a JSON object or array.
        /// </summary>
        public static bool IsJson(string text)
        {
            text = text?.Trim();
            if (string.IsNullOrEmpty(text) || !(text.StartsWith("{") || text.StartsWith("[")))
            {
                return false;
            }

            try
            {
                JToken.Parse(text);
                return true;
            }
            catch (JsonReaderException)
            {
                return false;
            }
        }

        public static string FormatJson(string json)
        {
            return JToken.Parse(json).ToString(Formatting.Indented);
        }
    }
}
