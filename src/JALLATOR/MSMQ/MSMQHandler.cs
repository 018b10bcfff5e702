/*
 * Wraps one System.Messaging queue for sending and receiving MSMQMessage objects as JSON text. The
 * constructor resolves a private queue path, creates the queue if it does not exist, and opens it.
 * It throws if the opened queue's transactional flag differs from the one requested, and every
 * later call uses that opened queue. Sends serialize each message with JObject into a string body;
 * receives set an XML string formatter first and parse the body back into MSMQMessage. Dispose
 * closes the queue and clears the field.
 */
using System;
using System.Collections.Generic;
using System.Messaging;
using Newtonsoft.Json.Linq;
using System.Security.Principal;

namespace JALLATOR.MSMQ
{
    public class MSMQHandler : IDisposable
    {
        /// <summary>
        /// Queue path set by Create and then used by the constructor to open the queue.
        /// </summary>
        String _path;

        /// <summary>
        /// Returns false only for an empty name. If a queue already exists at the path, it returns
        /// true without looking at its transactional setting; the constructor checks that instead.
        /// </summary>
        public bool Create(string name, bool isLocalComputer, bool transactional)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            if (isLocalComputer)
            {
                _path = @".\private$\" + name;
            }
            else
            {
                // A non-local queue is addressed by a direct TCP format name on a fixed host.
                _path = @"FormatName:DIRECT=TCP:192.168.1.125\private$\" + name;
            }

            if (MessageQueue.Exists(_path))
            {
                return true;
            }
            else
            {
                if (MessageQueue.Create(_path, transactional) != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Opened queue shared by every send and receive method; it is null after Dispose.
        /// </summary>
        public MessageQueue _msmq = null;

        public MSMQHandler(string name, bool isLocalComputer = true, bool transactional = false)
        {

            bool isSuccess = Create(name, isLocalComputer, transactional);
            //队列创建成功
            if (isSuccess)
            {
                _msmq = new MessageQueue(_path);
                // An existing queue keeps its own transactional flag. A request that finds a queue
                // with the other setting ends here with an exception.
                if (_msmq.Transactional != transactional)
                {
                    //实例化的 Queue 事务性不一致 
                    throw new Exception("MSMQHandler:消息队列事务性标志不一致");
                }
            }
            //队列创建失败
            else
            {
                //初始化消息队列失败
                throw new Exception("MSMQHandler:初始化消息队列失败");
            }
        }

        /// <summary>
        /// An empty label becomes the message GUID. Returns true whenever the underlying Send does
        /// not throw; any error reaches the caller.
        /// </summary>
        public bool Send(MSMQMessage msg, string label = "")
        {
            if (string.IsNullOrEmpty(label))
            {
                label = msg.GUID;
            }

            // The body is the JSON text of the message's public properties, and the receive
            // methods read it back as a string.
            JObject content = JObject.FromObject(msg);
            System.Messaging.Message msmqMSG = new System.Messaging.Message(content.ToString());
            // A transactional queue needs a transaction type on send, so each message gets its own
            // single internal transaction.
            if (_msmq.Transactional)
            {
                _msmq.Send(msmqMSG, label, MessageQueueTransactionType.Single);
            }
            else
            {
                _msmq.Send(msmqMSG, label);
            }

            return true;
        }


        /// <summary>
        /// On a transactional queue all messages go in one transaction, so an error aborts every
        /// send in the batch. On a plain queue, messages sent before the error stay sent. Any
        /// exception returns false.
        /// </summary>
        public bool Send(List<MSMQMessage> msgs)
        {
            MessageQueueTransaction MQTran = new MessageQueueTransaction();
            try
            {
                if (_msmq.Transactional)
                    MQTran.Begin();

                foreach (var msg in msgs)
                {
                    JObject content = JObject.FromObject(msg);
                    System.Messaging.Message msmqMSG = new System.Messaging.Message(content.ToString());

                    string label = msg.GUID;


                    if (_msmq.Transactional)
                        _msmq.Send(msmqMSG, label, MQTran);
                    else
                        _msmq.Send(msmqMSG, label);
                }
                if (_msmq.Transactional)
                    MQTran.Commit();
                return true;
            }
            catch (Exception)
            {
                if (_msmq.Transactional)
                    MQTran.Abort();
                return false;
            }
        }

        /// <summary>
        /// Returns null when no message arrives within one second: the timeout throws, and the
        /// empty catch leaves queueMessage null.
        /// </summary>
        public MSMQMessage ReceiveAndRemove()
        {
            MSMQMessage msg=null;
            System.Messaging.Message queueMessage = null;
            try
            {
                // Must be set before Receive so that Body can be read as the string written by
                // Send.
                _msmq.Formatter = new XmlMessageFormatter(new Type[] { typeof(string) });
                if (_msmq.Transactional)
                {
                    queueMessage = _msmq.Receive(new TimeSpan(0, 0, 1), MessageQueueTransactionType.Single);
                }
                else
                {
                    queueMessage = _msmq.Receive(new TimeSpan(0, 0, 1));
                }
            }
            catch (Exception)
            {
            }
           
            if(queueMessage!=null)
            {
                string strMsg = queueMessage.Body as string;
                // A body that isn't valid JSON throws here, outside the try, and the error reaches
                // the caller.
                JObject dataObj = JObject.Parse(strMsg);
                msg = dataObj.ToObject<MSMQMessage>();
            }
            return msg;
        }


        /// <summary>
        /// Reads up to count messages, waiting one second for each, and stops at the first failed
        /// read, such as a timeout.
        /// </summary>
        public List<MSMQMessage> ReceiveAndRemove_List(int count)
        {
            MessageQueueTransaction MQTran = new MessageQueueTransaction();
            List<MSMQMessage> msgs = new List<MSMQMessage>();

            try
            {
                _msmq.Formatter = new XmlMessageFormatter(new Type[] { typeof(string) });
                if (_msmq.Transactional)
                    MQTran.Begin();
                for (int i = 0; i < count; i++)
                {
                    try
                    {
                        System.Messaging.Message queueMessage = _msmq.Receive(new TimeSpan(0, 0, 1));
                        if(queueMessage!=null)
                        {
                            string strMsg = queueMessage.Body as string;
                            JObject dataObj = JObject.Parse(strMsg);
                            MSMQMessage msg = dataObj.ToObject<MSMQMessage>();
                            msgs.Add(msg);
                        }
                       

                    }
                    catch (Exception ex)
                    {
                        //如果拿不到直接跳出
                        break;
                    }
                }

                // The transaction commits only when exactly count messages were read. Example:
                // count 5 with 3 waiting gives 3 reads, a timeout and an abort, and the 3 are
                // still returned. Count 0 skips the loop and commits an empty list.
                if (_msmq.Transactional)
                {
                    if (msgs.Count == count)
                    {
                        MQTran.Commit();
                    }
                    else
                    {
                        MQTran.Abort();
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors outside the inner loop, such as Begin failing, abort the transaction and
                // give an empty list.
                if (_msmq.Transactional)
                    MQTran.Abort();

                //删除消息失败

                return new List<MSMQMessage>();
            }
            return msgs;
        }

        /// <summary>
        /// Setting the field to null makes a second call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (_msmq != null)
            {
                _msmq.Close();
                _msmq.Dispose();
                _msmq = null;
            }
        }
    }
}
