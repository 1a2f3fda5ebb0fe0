// Stand-in for the application server behind IKNmIncolWCF: hosts KNmIncolWCF at
// net.tcp://localhost:{port}/IKNmIncolWCF. Arguments: port, login password, SQLite database file.
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KNmIncolBD.ServiceReference;

namespace KNmIncolWCFStub
{
    static class Program
    {
        static void Main(string[] args)
        {
            KNmIncolWCF.Password = args[1];
            KNmIncolWCF.ConnectionString = "Data Source=" + args[2];
            KNmIncolWCF.Query("CREATE TABLE IF NOT EXISTS PROGRAMAS (CODIGO TEXT PRIMARY KEY, RUTA TEXT)", new object[0]);

            string address = "net.tcp://localhost:" + args[0] + "/IKNmIncolWCF";
            ServiceHost host = new ServiceHost(typeof(KNmIncolWCF));
            host.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = 1000 });
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmIncolWCF), new NetTcpBinding(SecurityMode.None), address);
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Add(new ObjectArrayFormatter());
            }
            host.Open();
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(new FaultSender());
            }
            Console.WriteLine("Listening on " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
