/*
 * Drives the queue stored procedures and MSMQHandler end to end. The procedures are judged by
 * their return codes and their log and OUTPUT values: 0 for success, 1 for a failed setup or an
 * empty queue, and 2 for a message whose id is not a GUID. The handler tests cover batch sending
 * on plain and transactional queues.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using JALLATOR.MSMQ;
using Xunit;

// These run against the RabbitMQ server that Mono's System.Messaging uses in place of MSMQ. It
// keeps queues between runs, so each test takes a queue name of its own.
public class MSMQTests
{
    static string NewQueueName()
    {
        // The compact N format gives a hex-only name, so each test gets a fresh queue that needs
        // no escaping.
        return "test_" + Guid.NewGuid().ToString("N");
    }

    static List<MSMQMessage> Batch(int count)
    {
        // Commands and data run cmd1, data1 up to cmdN, dataN, so tests can check order by Command
        // or GUID.
        return Enumerable.Range(1, count).Select(i => new MSMQMessage(Guid.NewGuid().ToString(), "cmd" + i, "data" + i, "T01")).ToList();
    }

    [Fact]
    public void SendAndRecvProcedures_PassTheMessageThroughALocalQueue()
    {
        string queue = NewQueueName();
        Guid id = Guid.NewGuid();
        SqlString log;
        Assert.Equal(0, StoredProcedures.sp_SendMSMQMsg_CLR(new SqlGuid(id), "refresh", "{\"id\":7}", "T01", queue, SqlBoolean.True, out log).Value);

        SqlGuid gotId;
        SqlString command, data, tenantCode;
        Assert.Equal(0, StoredProcedures.sp_RecvMSMQMsg_CLR(queue, SqlBoolean.True, out gotId, out command, out data, out tenantCode, out log).Value);
        Assert.Equal(id, gotId.Value);
        Assert.Equal("refresh", command.Value);
        Assert.Equal("{\"id\":7}", data.Value);
        Assert.Equal("T01", tenantCode.Value);

        // A SQL NULL body must come back as NULL, not as an empty string.
        Assert.Equal(0, StoredProcedures.sp_SendMSMQMsg_CLR(new SqlGuid(id), "refresh", SqlString.Null, "T01", queue, SqlBoolean.True, out log).Value);
        Assert.Equal(0, StoredProcedures.sp_RecvMSMQMsg_CLR(queue, SqlBoolean.True, out gotId, out command, out data, out tenantCode, out log).Value);
        Assert.True(data.IsNull);

        // Both messages are consumed, so this third receive returns 1 and logs the empty-queue
        // text.
        Assert.Equal(1, StoredProcedures.sp_RecvMSMQMsg_CLR(queue, SqlBoolean.True, out gotId, out command, out data, out tenantCode, out log).Value);
        Assert.Equal("Queue is empty", log.Value);
    }

    [Fact]
    public void Procedures_ReportTheirErrors()
    {
        SqlString log;
        // An empty or NULL queue name fails before sending, returning 1 with the handler's setup
        // error in the log.
        Assert.Equal(1, StoredProcedures.sp_SendMSMQMsg_CLR(new SqlGuid(Guid.NewGuid()), "c", "d", "t", "", SqlBoolean.True, out log).Value);
        Assert.Contains("MSMQHandler:初始化消息队列失败", log.Value);
        Assert.Equal(1, StoredProcedures.sp_SendMSMQMsg_CLR(new SqlGuid(Guid.NewGuid()), "c", "d", "t", SqlString.Null, SqlBoolean.True, out log).Value);
        Assert.Contains("MSMQHandler:初始化消息队列失败", log.Value);

        string queue = NewQueueName();
        using (MSMQHandler handler = new MSMQHandler(queue))
        {
            handler.Send(new MSMQMessage("not-a-guid", "c", "d", "t"));
        }
        SqlGuid id;
        SqlString command, data, tenantCode;
        Assert.Equal(2, StoredProcedures.sp_RecvMSMQMsg_CLR(queue, SqlBoolean.True, out id, out command, out data, out tenantCode, out log).Value);
    }

    [Fact]
    public void Batch_OnANonTransactionalQueue_ComesOutInFullThenShortBatches()
    {
        List<MSMQMessage> sent = Batch(3);
        using (MSMQHandler handler = new MSMQHandler(NewQueueName()))
        {
            Assert.True(handler.Send(sent));
            // Three messages with a batch size of two give a full first batch in send order, then
            // the single remainder.
            Assert.Equal(new[] { "cmd1", "cmd2" }, handler.ReceiveAndRemove_List(2).Select(m => m.Command));
            Assert.Equal(new[] { sent[2].GUID }, handler.ReceiveAndRemove_List(2).Select(m => m.GUID));
        }
    }

    [Fact]
    public void Batch_OnATransactionalQueue_ComesOutWholeInOrder()
    {
        List<MSMQMessage> sent = Batch(3);
        // The two true arguments give a transactional queue, read back one message at a time in
        // send order until it yields null.
        using (MSMQHandler handler = new MSMQHandler(NewQueueName(), true, true))
        {
            Assert.True(handler.Send(sent));
            foreach (MSMQMessage msg in sent)
            {
                Assert.Equal(msg.GUID, handler.ReceiveAndRemove().GUID);
            }
            Assert.Null(handler.ReceiveAndRemove());
        }
    }
}
