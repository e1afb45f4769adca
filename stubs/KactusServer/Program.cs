// Stand-in of the Kactus application server: serves the IKgnpaiseWCF contract over net.tcp,
// with each answer built from the request, so that KgnpaiseBD's code can run. Not the real server.
// Uso: mono KactusServer.exe PUERTO USUARIO CLAVE [DEMORA]  (DEMORA: milisegundos antes de cada respuesta tras el login)
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using KgnpaiseBD.ServiceReference;

namespace KactusServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KgnpaiseWCF : IKgnpaiseWCF
    {
        public static string Usuario;
        public static string Clave;
        public static int Demora;

        private bool sesionIniciada;
        private List<string> proveedores = new List<string>();

        private void Registra(string llamada)
        {
            Console.WriteLine(llamada);
            System.Threading.Thread.Sleep(Demora);
            if (!sesionIniciada)
            {
                throw new FaultException("Sesión no iniciada");
            }
        }

        private void RegistraProveedor(string llamada, string ProviderName)
        {
            Registra(llamada + " " + ProviderName);
            if (string.IsNullOrEmpty(ProviderName))
            {
                throw new FaultException("Proveedor no indicado");
            }
            if (!proveedores.Contains(ProviderName))
            {
                proveedores.Add(ProviderName);
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            RegistraProveedor("AS_ApplyUpdates", ProviderName);
            ErrorCount = 0;
            OwnerData = Delta;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RegistraProveedor("AS_GetRecords", ProviderName);
            RecsOut = Params.Length;
            return ProviderName + ":" + CommandText;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            RegistraProveedor("AS_DataRequest", ProviderName);
            return Data.Length;
        }

        public object AS_GetProviderNames()
        {
            Registra("AS_GetProviderNames");
            return string.Join(",", proveedores);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            RegistraProveedor("AS_GetParams", ProviderName);
            return ProviderName;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            RegistraProveedor("AS_RowRequest", ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            RegistraProveedor("AS_Execute", ProviderName);
            Params = CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin " + pDataIN[0]);
            sesionIniciada = pDataIN.Length == 2 && Usuario.Equals(pDataIN[0]) && Clave.Equals(pDataIN[1]);
            if (!sesionIniciada)
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave incorrectos";
                return 1;
            }
            pDataOUT = new object[] { Usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registra("Generic");
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Registra("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registra("ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registra("BuscarPathProgramaArreglo");
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
            {
                pDataOUT[i] = pArrPrograma[i] + ".exe";
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registra("GenerarRMT");
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registra("AsignaEmpresa " + pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registra("EjecutarSQL");
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pDataOUT = new object[0];
                pStError = "Sentencia SQL vacía";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }

    // Las respuestas de falla de Mono no llevan RelatesTo y el cliente .NET no las reconoce:
    // este manejador arma la falla con el mensaje de la excepción y la relaciona con la solicitud.
    public class ManejadorFallas : IErrorHandler, IServiceBehavior
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            MessageFault falla = MessageFault.CreateFault(new FaultCode("Receiver", "http://www.w3.org/2003/05/soap-envelope"), error.Message);
            fault = Message.CreateMessage(version, falla, "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(this);
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }

    public class Program
    {
        public static void Main(string[] args)
        {
            KgnpaiseWCF.Usuario = args[1];
            KgnpaiseWCF.Clave = args[2];
            KgnpaiseWCF.Demora = args.Length > 3 ? int.Parse(args[3]) : 0;
            ServiceHost host = new ServiceHost(typeof(KgnpaiseWCF));
            host.AddServiceEndpoint(typeof(IKgnpaiseWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + args[0] + "/KgnpaiseWCF");
            host.Description.Behaviors.Add(new ManejadorFallas());
            host.Open();
            Console.WriteLine("listening");
            Console.ReadLine();
            host.Close();
        }
    }
}
