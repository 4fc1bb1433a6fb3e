// Stand-in for the remote data service: hosts KNmRtilaWCF with Mono's ServiceHost on
// net.tcp://localhost:PORT/IKNmRtilaWCF for the accounts given as user:password.
using System;
using System.ServiceModel;
using KNmRtilaBD.ServiceReference;

namespace KNmRtilaWCF
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("uso: mono KNmRtilaWCF.exe PUERTO usuario:clave [usuario:clave ...]");
                return 2;
            }
            for (var i = 1; i < args.Length; i++)
            {
                var separador = args[i].IndexOf(':');
                KNmRtilaWCF.Cuentas[args[i].Substring(0, separador)] = args[i].Substring(separador + 1);
            }
            var direccion = "net.tcp://localhost:" + args[0] + "/IKNmRtilaWCF";
            var host = new ServiceHost(typeof(KNmRtilaWCF));
            var endpoint = host.AddServiceEndpoint(typeof(IKNmRtilaWCF), new NetTcpBinding(SecurityMode.None), direccion);
            foreach (var operation in endpoint.Contract.Operations)
                operation.Behaviors.Add(new FormateadorObjetos());
            host.Description.Behaviors.Add(new ManejadorFallas());
            host.Open();
            Console.WriteLine("KNmRtilaWCF escuchando en " + direccion);
            Console.In.ReadToEnd();
            host.Close();
            return 0;
        }
    }
}
