/*
 * Receives serialized ATData objects over an inbound named pipe and passes each one to
 * PerformanceData.Update. Each PipeFunc run owns one pipe instance: it waits for a client, then
 * queues a fresh PipeFunc so that another instance is listening while it reads, up to 100
 * instances. The nested binder restricts which types the formatter may create.
 */
using System;
using System.Reflection;
using System.Threading;
using PerformanceCommon;
using System.IO.Pipes;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace PerformanceWindow
{
    public class PipeServer
    {
        private sealed class ATDataBinder : SerializationBinder
        {
            /// <summary>
            /// Drops version details from the assembly name and resolves the type only from
            /// ATData's assembly or mscorlib. It throws SerializationException for anything
            /// unresolved or refused by IsAllowed.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                string assembly = new AssemblyName(assemblyName).Name;
                Type type = null;

                if (assembly == typeof(ATData).Assembly.GetName().Name)
                    type = typeof(ATData).Assembly.GetType(typeName, false);
                else if (assembly == "mscorlib")
                    type = typeof(object).Assembly.GetType(typeName, false);

                if (type == null || !IsAllowed(type))
                    throw new SerializationException("Type not allowed: " + typeName);

                return type;
            }

            /// <summary>
            /// Arrays and other element types are judged by their element, and closed generics by
            /// every argument and then by their definition. Core-library types pass only in the
            /// System or System.Collections.Generic namespace and not as delegates; for example,
            /// Dictionary&lt;string, ATData&gt; passes, while System.Collections.ArrayList is
            /// refused.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.HasElementType)
                    return IsAllowed(type.GetElementType());

                if (type.IsGenericType && !type.IsGenericTypeDefinition)
                {
                    foreach (Type argument in type.GetGenericArguments())
                    {
                        if (!IsAllowed(argument))
                            return false;
                    }
                    type = type.GetGenericTypeDefinition();
                }

                if (type.Assembly == typeof(ATData).Assembly)
                    return true;

                if (type.Assembly != typeof(object).Assembly
                    || typeof(Delegate).IsAssignableFrom(type)
                    || type.FullName == "System.DelegateSerializationHolder")
                    return false;

                string ns = type.Namespace;
                return ns == "System" || ns == "System.Collections.Generic";
            }
        }

        public PipeServer(PerformanceData data)
        {
            WaitCallback callBack = new WaitCallback(PipeFunc);
            ThreadPool.QueueUserWorkItem(callBack, data);
        }

        private void PipeFunc(Object state)
        {
            NamedPipeServerStream pipe = new NamedPipeServerStream("elum_pipe", PipeDirection.In, 100);
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new ATDataBinder();

            PerformanceData data = state as PerformanceData;

            pipe.WaitForConnection();

            WaitCallback callBack = new WaitCallback(PipeFunc);
            ThreadPool.QueueUserWorkItem(callBack, data);


            // Any read or update failure is swallowed, and reading continues until the client
            // disconnects.
            while (pipe.IsConnected == true)
            {

                try
                {
                    var item = bf.Deserialize(pipe) as ATData;
                    data.Update(item);
                }
                catch (Exception)
                {
                }

            }

            pipe.Dispose();
        }
    }
}
