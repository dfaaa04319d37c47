// Stand-in for the GarnoNia.Nirvana client library and its realm server, which can't be had here.
// It hands the queue work on to a Redis server through StackExchange.Redis: the realm name is the
// server's host:port, and each queue is a Redis list.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using StackExchange.Redis;

namespace GarnoNia.Nirvana
{
    public class ConnectionStatusEventArgs : EventArgs
    {
        public ConnectionStatusEventArgs(bool isConnected) { IsConnected = isConnected; }

        public bool IsConnected { get; }
    }

    public class AsyncExceptionEventArgs : EventArgs
    {
        public AsyncExceptionEventArgs(Exception error) { Error = error; }

        public Exception Error { get; }
    }

    public class Properties
    {
    }

    public class Message
    {
        public Message(Properties properties, byte[] body) { Body = body; }

        internal byte[] Body { get; }
    }

    public interface IProducer
    {
        void Send(Message message);
    }

    public interface IQueueSession
    {
        IProducer CreateProducer(string queueName);
    }

    public class Session : IDisposable
    {
        private readonly string realmName;
        private readonly List<Task> sent = new List<Task>();
        private ConnectionMultiplexer connection;

        public Session(string realmName) { this.realmName = realmName; }

        public event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;
        public event EventHandler<AsyncExceptionEventArgs> AsynchronousExceptionRaised;

        public IQueueSession Queues => new QueueSession(this);

        public void Initialize()
        {
            connection = ConnectionMultiplexer.Connect(realmName);
            connection.ConnectionFailed += (s, e) => ConnectionStatusChanged?.Invoke(this, new ConnectionStatusEventArgs(false));
            connection.ConnectionRestored += (s, e) => ConnectionStatusChanged?.Invoke(this, new ConnectionStatusEventArgs(true));
        }

        // Pushes without waiting for the answer; a failed push raises AsynchronousExceptionRaised.
        internal void Push(string queueName, byte[] body)
        {
            sent.Add(connection.GetDatabase().ListRightPushAsync(queueName, body).ContinueWith(push =>
            {
                if (push.IsFaulted)
                    AsynchronousExceptionRaised?.Invoke(this, new AsyncExceptionEventArgs(push.Exception.InnerException));
            }));
        }

        // Waits for every message sent so far to be answered, so that no failure is lost.
        public void Dispose()
        {
            Task.WaitAll(sent.ToArray());
            connection.Dispose();
        }
    }

    class QueueSession : IQueueSession
    {
        private readonly Session session;

        public QueueSession(Session session) { this.session = session; }

        public IProducer CreateProducer(string queueName) => new Producer(session, queueName);
    }

    class Producer : IProducer
    {
        private readonly Session session;
        private readonly string queueName;

        public Producer(Session session, string queueName)
        {
            this.session = session;
            this.queueName = queueName;
        }

        public void Send(Message message) => session.Push(queueName, message.Body);
    }
}
