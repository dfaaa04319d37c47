using System;
using System.Threading;
using GarnoNia.Nirvana;

namespace GarnoNia.Nirvana.Samples
{
    //
    // This program creates N messages with a fixed body of size K
    // and will continuously send them to the QUEUE.
    //
    class ExQueuePublisher
    {
        private int messagesSent = 0;
        private string rName;
        private string qName;
        private int count = 10;
        private int size = 100;

        public ExQueuePublisher(string[] args)
        {
            // Exits with code 2 when fewer than two arguments are given, the same code used for
            // asynchronous errors.
            if (args.Length < 2)
            {
                Console.WriteLine("Realm name and Queue name required");
                Environment.Exit(2);
            }

            rName = args[0];
            qName = args[1];
            
            if (args.Length > 2)
            {
                // Convert.ToInt32 throws on non-numeric text, ending the program before any
                // connection is made.
                count = Convert.ToInt32(args[2]);
            }

            if (args.Length > 3)
            {
                size = Convert.ToInt32(args[3]);
            }

            start();
        }

            private void start()
        {
            // Create new session and initialize the local Session object.
            Session session = new Session(rName);
            session.Initialize();

            Console.WriteLine("Initialized...");

            session.AsynchronousExceptionRaised += session_AsynchronousExceptionRaised;
            session.ConnectionStatusChanged += session_ConnectionStatusChanged;
            // Prepare Queue provider and instance

            IQueueSession qSession = session.Queues;

            //
            // Fill out message body with as many symbols as required by user.
            //

            byte[] body = new byte[size];
            for (int i = 0; i < size; i++)
            {
                // Fills the body with printable ASCII cycling through codes 32 to 121; e.g. index
                // 0 gives 32 (space), index 90 wraps back to 32.
                body[i] = (byte)((i % 90) + 32);
            }

            Properties properties = new Properties();

            //
            // Pack all this content into the message. 
            //

            Message message = new Message(properties, body);

            Console.WriteLine("Starting publish of " + count + " events with a size of " + size + " bytes each");
            //  Create new producer
            IProducer producer = qSession.CreateProducer(qName);
            messagesSent = 0;

            // Only one message object is built and the same one is sent count times; with count
            // zero or less nothing is sent.
            while (messagesSent < count)
            {
                producer.Send(message);
                messagesSent += 1;
            }
            // Dispose the session and release all allocated resources.
            session.Dispose();
        }

        void session_ConnectionStatusChanged(object sender, ConnectionStatusEventArgs e)
        {
            // Loops on the same event args, so once called while disconnected this handler sleeps
            // here until something else ends the process.
            while(!e.IsConnected)
            {
                Console.WriteLine("Disconnected from Nirvana, Sleeping for 1 second...");
                try
                {
                    Thread.Sleep(1000);
                }
                catch(Exception)
                {
                    
                }
            }
            // Decrementing the counter makes the send loop resend one message after a status
            // change, so the count reached may include one repeat.
            messagesSent -= 1;
           
        }

        void session_AsynchronousExceptionRaised(object sender, AsyncExceptionEventArgs e)
        {
            // Something went wrong, print exception and exit!
            Console.WriteLine("Exception raised: {0}", e.Error.GetType());
            Console.WriteLine("Exception message: {0}", e.Error.Message);
            // Exits at once, so the session is not disposed on this path.
            Environment.Exit(2);
        }

        public static void Main(string[] args)
        {
           new ExQueuePublisher(args);
        }

    }

}
