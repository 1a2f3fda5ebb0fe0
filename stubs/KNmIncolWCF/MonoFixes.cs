// Part of the stand-in service: the two things Mono's WCF server lacks. ObjectArrayFormatter reads and
// writes each body part with a DataContractSerializer that knows object[], so object parameters and
// results holding arrays are answered; FaultSender sends each exception as a fault the client matches.
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;

namespace KNmIncolWCFStub
{
    class ObjectArrayFormatter : IOperationBehavior, IDispatchMessageFormatter
    {
        private OperationDescription operation;

        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            operation = operationDescription;
            dispatchOperation.Formatter = this;
        }

        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation) { }
        public void Validate(OperationDescription operationDescription) { }

        private static DataContractSerializer Serializer(MessagePartDescription part)
        {
            Type type = part.Type.IsByRef ? part.Type.GetElementType() : part.Type;
            return new DataContractSerializer(type, part.Name, part.Namespace, new[] { typeof(object[]) });
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            XmlDictionaryReader reader = message.GetReaderAtBodyContents();
            if (reader.IsEmptyElement)
            {
                return;
            }
            reader.ReadStartElement();
            foreach (MessagePartDescription part in operation.Messages[0].Body.Parts)
            {
                parameters[part.Index] = Serializer(part).ReadObject(reader, false);
            }
        }

        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            MessageBodyDescription body = operation.Messages[1].Body;
            return Message.CreateMessage(messageVersion, operation.Messages[1].Action, new Body(writer =>
            {
                writer.WriteStartElement(body.WrapperName, body.WrapperNamespace);
                if (body.ReturnValue != null && body.ReturnValue.Type != typeof(void))
                {
                    Serializer(body.ReturnValue).WriteObject(writer, result);
                }
                foreach (MessagePartDescription part in body.Parts)
                {
                    Serializer(part).WriteObject(writer, parameters[part.Index]);
                }
                writer.WriteEndElement();
            }));
        }

        class Body : BodyWriter
        {
            private readonly Action<XmlDictionaryWriter> write;

            public Body(Action<XmlDictionaryWriter> write) : base(true)
            {
                this.write = write;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                write(writer);
            }
        }
    }

    class FaultSender : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            MessageFault messageFault = MessageFault.CreateFault(new FaultCode("Sender"), new FaultReason(error.Message));
            fault = Message.CreateMessage(version, messageFault, "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }
}
