/*
 * Holds the default workflow timeout and the key names used to read adapter settings from the
 * configuration dictionary. The keys select the resource topic, the timeout, a fallback workflow
 * type and one optional workflow type per operation.
 */
namespace WelvaLix.WSTransfer.Adapters
{
    public sealed class Defaults
    {
        public Defaults() { }
        public sealed class Values
        {
            /// <summary>
            /// Seconds. It is used when the configuration has no timeout entry or has one that does
            /// not parse as an integer.
            /// </summary>
            public const int WorkflowTimeOut = 60;
        }
        public sealed class Keys
        {
            public const string Topic = "topic";
            public const string WorkflowTimeOut = "WorkflowTimeOut";
            public const string Config = "Config";
            public const string WorkflowType = "WorkflowType";
            public const string WorkflowTypeCreate = "WorkflowTypeCreate";
            public const string WorkflowTypeGet = "WorkflowTypeGet";
            public const string WorkflowTypePut = "WorkflowTypePut";
            public const string WorkflowTypeDelete = "WorkflowTypeDelete";
        }
    }
}
