/*
 * ExceptionWrapper keeps an exception's message, an optional inner wrapper and an optional extra
 * object as a chain of plain data. GetMessages walks that chain from the outermost to the
 * innermost wrapper, and ToString builds on it to print the chain as indented lines. GetConfig and
 * SetConfig move the same three fields to and from a ParameterNode, keyed by the property names.
 * ToException rebuilds the chain as nested System.Exception objects.
 */
using System;
using System.Collections.Generic;
using System.Text;
using galverex.Serialization.ParameterNodes;

namespace galverex.Exceptions
{
    public class ExceptionWrapper : IParameterNode, IParameterNodeSerializable
    {
        public ExceptionWrapper InnerException { get; private set; }
        public object OtherInfo { get; private set; }
        
        public string Message { get; private set; } = string.Empty;

        /// <summary>
        /// Leaves Message as an empty string and the other two properties null until SetConfig
        /// assigns them.
        /// </summary>
        private ExceptionWrapper()
        {
            
        }

        public ExceptionWrapper(string message, ExceptionWrapper innerException = null, object otherInfo = null)
        {
            this.Message = message;
            this.InnerException = innerException;
            this.OtherInfo = otherInfo;
        }

        public static string[] GetMessages(ExceptionWrapper exception)
        {
            List<string> messages = new List<string>();
            GetMessageRecursive(exception, messages);
            return messages.ToArray();
        }
        /// <summary>
        /// Adds this wrapper's message, then recurses into the inner one, so the list ends up
        /// ordered from outermost to innermost. The starting wrapper must not be null.
        /// </summary>
        private static void GetMessageRecursive(ExceptionWrapper exception, List<string> messageList)
        {
            messageList.Add(exception.Message);
            if (exception.InnerException != null)
                GetMessageRecursive(exception.InnerException, messageList);
        }

        #region Serialization
        void IParameterNodeSerializable.SetConfig(ParameterNode node)
        {
            // Message is read every time. The two optional keys are read only when present, so an
            // absent key leaves its property unchanged.
            this.Message = node.GetValue<string>(nameof(Message));
            if (node.ContainsKey(nameof(InnerException)))
                this.InnerException = node.GetValue<ExceptionWrapper>(nameof(InnerException));
            if (node.ContainsKey(nameof(OtherInfo)))
                this.OtherInfo = node.GetValue<object>(nameof(OtherInfo));
        }

        ParameterNode IParameterNodeSerializable.GetConfig()
        {
            ParameterNode node = new ParameterNode(typeof(ExceptionWrapper), false)
            {
                { nameof(Message), Message }
            };
            // Null members are not written at all. On read-back, SetConfig's ContainsKey checks
            // then leave those properties null.
            if (InnerException != null)
                node.Add(nameof(InnerException), InnerException);
            if (OtherInfo != null)
                node.Add(nameof(OtherInfo), OtherInfo);
            return node;
        }
        #endregion

        public Exception ToException()
        {
            // Recursion mirrors the inner chain as inner exceptions. OtherInfo is not carried
            // over.
            return new Exception(Message, InnerException?.ToException());
        }

        public override string ToString()
        {
            string[] messages = GetMessages(this);
            // messages[0] always exists because GetMessages adds at least this wrapper's message.
            // For example, the chain A→B→C yields "A", then "\t-> Inner exception: B", then
            // "\t\t-> Inner exception: C", each on its own line.
            StringBuilder builder = new StringBuilder(messages[0] + "\n");
            string sep = "\t";
            for (int i = 1; i < messages.Length; i++)
            {
                builder.AppendLine($"{sep}-> Inner exception: {messages[i]}");
                sep += "\t";
            }
            return builder.ToString();
        }
    }
}
