using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Description;
using System.Xml;

namespace KactusDiscovery
{
    /// <summary>
    /// Mono's WCF does not hand an operation's [ServiceKnownType] types to the serializer of a
    /// synchronous operation, so an object holding an object[] cannot be sent. This behavior takes
    /// the place of the default one and passes the operation's own known types.
    /// </summary>
    public class KnownTypesSerializerBehavior : DataContractSerializerOperationBehavior
    {
        private readonly IList<Type> operationKnownTypes;

        public KnownTypesSerializerBehavior(OperationDescription operation) : base(operation)
        {
            operationKnownTypes = operation.KnownTypes;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Union(operationKnownTypes));
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Union(operationKnownTypes));
        }

        /// <summary>
        /// Used by ServiceWrapper on the client's endpoint and by the app server on its own.
        /// </summary>
        public static void Apply(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesSerializerBehavior(operation));
            }
        }
    }
}
