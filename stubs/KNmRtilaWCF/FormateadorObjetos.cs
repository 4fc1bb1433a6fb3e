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
        /// <summary>
        /// One serializer a part, made once: the in and ref parameters, the return value (null for
        /// void) and the out and ref parameters, each in order.
        /// </summary>
        private DataContractSerializer[] entradas;
        private DataContractSerializer resultado;
        private DataContractSerializer[] salidas;

        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            operacion = operationDescription;
            var metodo = operationDescription.SyncMethod;
            var parametros = metodo.GetParameters();
            entradas = parametros.Where(p => !p.IsOut).Select(Serializador).ToArray();
            if (metodo.ReturnType != typeof(void))
                resultado = Serializador(metodo.ReturnType, operacion.Name + "Result");
            salidas = parametros.Where(p => p.ParameterType.IsByRef).Select(Serializador).ToArray();
            dispatchOperation.Formatter = this;
        }

        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation) { }
        public void Validate(OperationDescription operationDescription) { }

        private static DataContractSerializer Serializador(ParameterInfo parametro)
        {
            var tipo = parametro.ParameterType.IsByRef ? parametro.ParameterType.GetElementType() : parametro.ParameterType;
            return Serializador(tipo, parametro.Name);
        }

        private static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo, nombre, Espacio, new[] { typeof(object[]) });
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            var lector = message.GetReaderAtBodyContents();
            lector.ReadStartElement(operacion.Name, Espacio);
            for (var i = 0; i < entradas.Length; i++)
                parameters[i] = entradas[i].ReadObject(lector);
        }

        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            return Message.CreateMessage(messageVersion, operacion.Messages[1].Action, new Respuesta(this, parameters, result));
        }

        private class Respuesta : BodyWriter
        {
            private readonly FormateadorObjetos formateador;
            private readonly object[] valores;
            private readonly object valorResultado;

            public Respuesta(FormateadorObjetos formateador, object[] valores, object valorResultado) : base(true)
            {
                this.formateador = formateador;
                this.valores = valores;
                this.valorResultado = valorResultado;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(formateador.operacion.Name + "Response", Espacio);
                if (formateador.resultado != null)
                    formateador.resultado.WriteObject(writer, valorResultado);
                for (var i = 0; i < formateador.salidas.Length; i++)
                    formateador.salidas[i].WriteObject(writer, valores[i]);
                writer.WriteEndElement();
            }
        }
    }
}
