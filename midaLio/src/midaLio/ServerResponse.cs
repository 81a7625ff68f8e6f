/*
 * JSON models for server replies. CamDirector parses ServerResponse for every reply that is not an
 * auth reply, treats error_code -1 as success, and otherwise logs message. MessageList and
 * MessageItem describe a list of messages, each tagged with a type.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace midaLio
{
    internal sealed class ServerResponse
    {
        private string _message;
        /// <summary>
        /// Declared as object, so the body is accepted whatever its JSON shape.
        /// </summary>
        private object _body;
        private int _error_code;

        public ServerResponse()
        {
        }

        [JsonProperty("message")]
        public string Message
        {
            get => _message;
            set => _message = value;
         }
        
        [JsonProperty("body")]
        public object Body
        {
            get => _body;
            set => _body = value;
        }
        
        [JsonProperty("error_code")]
        public int ErrorCode
        {
            get => _error_code;
            set => _error_code = value;
        }
        
    }
    
    /// <summary>
    /// Serialisable list of messages returned by the server.
    /// </summary>
    /// <example>
    /// <code>
    /// {    
    ///      "messages":
    ///      [ 
    ///          {
    ///          "message_type": "General",
    ///          "message": "..."
    ///          }
    ///       ]
    /// }
    /// </code>
    /// </example>
    internal sealed class MessageList 
    {
        private List<MessageItem> _messages;
        
        public MessageList()
        {
            // Starts as an empty list, so a reply without a "messages" key gives an empty list
            // rather than null.
            Messages = new List<MessageItem>();
        }

        [JsonProperty("messages")]
        public List<MessageItem> Messages
        {
            get => _messages;
            set => _messages = value;
        }
    }
    
    
    internal sealed class MessageItem
    {
        private string _message_type;
        private string _message;
        
        public MessageItem() { }
        
        [JsonProperty("message_type")]
        public string MessageType
        {
            get { return _message_type; }
            set { _message_type = value; }
        }
        
        [JsonProperty("message")]
        public string Text
        {
            get { return _message; }
            set { _message = value; }
        }
    }
}
