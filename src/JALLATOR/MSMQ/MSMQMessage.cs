/*
 * Carries one queued message as four strings: an id, a command, a data payload and a tenant code.
 * The handler converts it to and from JSON through its public properties, so these property names
 * are the keys in the queue's message bodies.
 */
using System;

namespace JALLATOR.MSMQ
{
    [Serializable]
    public class MSMQMessage
    {

        private string guid;

        /// <summary>
        /// 消息唯一ID
        /// </summary>
        public string GUID
        {
            get
            {
                return guid;
            }
            set
            {
                guid = value;
            }
        }

        private string command;

        /// <summary>
        /// 消息命令
        /// </summary>
        public string Command
        {
            get
            {
                return command;
            }
            set
            {
                command = value;
            }
        }

        private string data;

        /// <summary>
        /// 消息数据
        /// </summary>
        public string Data
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
            }
        }

        private string tenantCode;

        public string TenantCode
        {
            get
            {
                return tenantCode;
            }
            set
            {
                tenantCode = value;
            }
        }

        /// <summary>
        /// Json.NET's ToObject builds the object through this constructor and then sets only the
        /// properties present in the JSON. Missing ones stay empty strings instead of null.
        /// </summary>
        public MSMQMessage()
        {
            guid = "";
            command = "";
            data = "";
            tenantCode = "";
        }

        /// <summary>
        /// Stores the values as given, nulls included.
        /// </summary>
        public MSMQMessage(string _guid, string _command, string _data, string _tenantCode)
        {
            guid = _guid;
            command = _command;
            data = _data;
            tenantCode = _tenantCode;
        }
    }
}
