/*
 * Exposes the queue handler to SQL Server as two CLR stored procedures. One builds an MSMQMessage
 * from its parameters and sends it; the other takes one message off the queue and returns its
 * fields as output parameters. Each call opens the named queue with the handler's default
 * non-transactional flag, so a queue that exists as transactional makes the constructor throw.
 * Failures come back as a nonzero return code, with the exception text in log.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

using JALLATOR.MSMQ;

public partial class StoredProcedures
{
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static SqlInt32 sp_SendMSMQMsg_CLR(SqlGuid id, SqlString command, SqlString data, SqlString tenantCode, SqlString queueName, SqlBoolean isLocalComputer, out SqlString log)
    {
        log = "";

        try
        {
            string _queueName = queueName.IsNull ? null : queueName.Value;
            bool _isLocalComputer = isLocalComputer.IsTrue;

            // A NULL or empty queue name makes the constructor throw, which gives return code 1.
            MSMQHandler handler = new MSMQHandler(_queueName, _isLocalComputer);
            MSMQMessage msg = new MSMQMessage();
            msg.GUID = id.ToString();
            msg.Command = command.IsNull ? null : command.Value;
            msg.Data = data.IsNull ? null : data.Value;
            msg.TenantCode = tenantCode.IsNull ? null : tenantCode.Value;
            bool isSuccess = handler.Send(msg, "");
            handler.Dispose();

            // 0 means the message was sent. 1 means it was not, and log holds the exception text.
            return isSuccess ? 0 : 1;
        }
        catch (Exception e)
        {
            log += e.ToString();
            return 1;
        }
    }


    [Microsoft.SqlServer.Server.SqlProcedure]
    public static SqlInt32 sp_RecvMSMQMsg_CLR(SqlString queueName, SqlBoolean isLocalComputer, out SqlGuid id, out SqlString command, out SqlString data, out SqlString tenantCode, out SqlString log)
    {
        int error = 0;
        log = "";

        // Outputs start as SQL NULL so they stay NULL on an empty queue or an error.
        id = SqlGuid.Null;
        command = SqlString.Null;
        data = SqlString.Null;
        tenantCode = SqlString.Null;

        try
        {
            string _queueName = queueName.IsNull ? null : queueName.Value;
            bool _isLocalComputer = isLocalComputer.IsTrue;

            MSMQHandler handler = new MSMQHandler(_queueName, _isLocalComputer);
            MSMQMessage msg = handler.ReceiveAndRemove();
            handler.Dispose();

            if (msg != null)
            {
                // The GUID string is parsed back into a uniqueidentifier; a string that isn't a
                // GUID throws and gives return code 2.
                id = new SqlGuid(msg.GUID);
                command = msg.Command;
                data = msg.Data;
                tenantCode = msg.TenantCode;
            }
            else
            {
                // Return codes: 0 a message was read, 1 no message within the one-second wait, 2
                // an exception.
                log = "Queue is empty";
                error = 1;
            }

        }
        catch (Exception e)
        {
            error = 2;
            log += e.ToString();
        }
        return error;

    }
}
