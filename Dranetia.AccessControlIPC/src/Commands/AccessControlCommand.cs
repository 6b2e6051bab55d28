using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dranetia.AccessControlIPC.Commands
{
    /// <summary>
    /// The envelope of a command sent to an access control server: its type name and the command.
    /// </summary>
    public class AccessControlCommand
    {
        public string Type { get; set; }
        public object Command { get; set; }

        public AccessControlCommand(string type, object command)
        {
            Type = type;
            Command = command;
        }

        /// <summary>
        /// Reads a command envelope; Command becomes the class whose CommandName is the type.
        /// </summary>
        /// <param name="json">The envelope as JSON.</param>
        public AccessControlCommand(string json)
        {
            JObject envelope = JObject.Parse(json);
            Type = (string)envelope["Type"];
            Command = CommandTypes.Read(Type, envelope["Command"]);
        }
    }

    /// <summary>
    /// The envelope of a server's reply: its type name and the response.
    /// </summary>
    public class AccessControlResponse
    {
        public string Type { get; set; }
        public object Response { get; set; }

        public AccessControlResponse(string type, object response)
        {
            Type = type;
            Response = response;
        }

        /// <summary>
        /// Reads a reply envelope; Response becomes the class whose CommandName is the type.
        /// </summary>
        /// <param name="json">The envelope as JSON.</param>
        public AccessControlResponse(string json)
        {
            JObject envelope = JObject.Parse(json);
            Type = (string)envelope["Type"];
            Response = CommandTypes.Read(Type, envelope["Response"]);
        }
    }

    /// <summary>
    /// Finds the class of a command or response by its CommandName.
    /// </summary>
    internal static class CommandTypes
    {
        /// <summary>
        /// Deserializes the body into the class named by type; null for an unknown type or no body.
        /// </summary>
        internal static object Read(string type, JToken body)
        {
            Type target = typeof(CommandTypes).Assembly.GetTypes().FirstOrDefault(t =>
                t.Namespace == typeof(CommandTypes).Namespace &&
                (t.GetField("CommandName", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as string) == type);
            if (target == null || body == null || body.Type == JTokenType.Null)
            {
                return null;
            }

            return body.ToObject(target);
        }
    }
}
