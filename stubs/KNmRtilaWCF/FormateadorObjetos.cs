// Stand-in for the remote data service: Mono's DataContract formatter ignores [ServiceKnownType],
// so an object part holding an object[] cannot be read or written. This formatter knows object[].
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;

namespace KNmRtilaWCF
{
    public class FormateadorObjetos : IOperationBehavior, IDispatchMessageFormatter
    {
        private const string Espacio = "http://kactus";
        private OperationDescription operacion;

        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            operacion = operationDescription;
            dispatchOperation.Formatter = this;
        }

        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation) { }
        public void Validate(OperationDescription operationDescription) { }

        private static Type Tipo(ParameterInfo parametro)
        {
            return parametro.ParameterType.IsByRef ? parametro.ParameterType.GetElementType() : parametro.ParameterType;
        }

        private static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo, nombre, Espacio, new[] { typeof(object[]) });
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            var lector = message.GetReaderAtBodyContents();
            lector.ReadStartElement(operacion.Name, Espacio);
            var entradas = operacion.SyncMethod.GetParameters().Where(p => !p.IsOut).ToArray();
            for (var i = 0; i < entradas.Length; i++)
                parameters[i] = Serializador(Tipo(entradas[i]), entradas[i].Name).ReadObject(lector);
        }

        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            return Message.CreateMessage(messageVersion, operacion.Messages[1].Action, new Respuesta(operacion, parameters, result));
        }

        private class Respuesta : BodyWriter
        {
            private readonly OperationDescription operacion;
            private readonly object[] salidas;
            private readonly object resultado;

            public Respuesta(OperationDescription operacion, object[] salidas, object resultado) : base(true)
            {
                this.operacion = operacion;
                this.salidas = salidas;
                this.resultado = resultado;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(operacion.Name + "Response", Espacio);
                var metodo = operacion.SyncMethod;
                if (metodo.ReturnType != typeof(void))
                    Serializador(metodo.ReturnType, operacion.Name + "Result").WriteObject(writer, resultado);
                var parametros = metodo.GetParameters().Where(p => p.ParameterType.IsByRef).ToArray();
                for (var i = 0; i < parametros.Length; i++)
                    Serializador(Tipo(parametros[i]), parametros[i].Name).WriteObject(writer, salidas[i]);
                writer.WriteEndElement();
            }
        }
    }
}
