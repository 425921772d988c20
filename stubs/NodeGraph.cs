// Stand-in for the node graph library: only the members Program.cs calls. A graph is a JSON array
// of nodes, evaluated in order; geometry and image nodes are not rebuilt.
using System.Text.Json;
using Gradientspace.NodeGraph.Nodes;

namespace Gradientspace.NodeGraph
{
    /// <summary>
    /// Node types get evaluators only in order: NodeGraphCoreLibrary.Initialize fills the static
    /// Registered table, DefaultNodeLibrary.Build copies it into the instance, and Restore then
    /// attaches each node's evaluator by type name, returning false at the first unknown type with
    /// the earlier nodes already added. EvaluateGraph passes each node the value of the node its
    /// Input indexes, null when that node is not yet evaluated, and stops at the first exception,
    /// reporting it through OnEvaluationErrorEvent.
    /// </summary>
    public enum EGraphOutputType { Log, Debug, Error }

    public interface IGraphOutput
    {
        void AppendLine(string Line, EGraphOutputType OutputType = EGraphOutputType.Log);
        void Clear();
    }

    public static class DebugManager
    {
        public static bool GlobalEnableGraphDebugging;
    }

    public static class GlobalGraphOutput
    {
        static IGraphOutput? CurrentOutput;
        public static bool MirrorDebugToConsole;
        public static bool MirrorGraphIssuesToConsole;

        public static void SetCurrentOutput(IGraphOutput Output) { CurrentOutput = Output; }
        public static void AppendLog(string Line) { Append(Line, EGraphOutputType.Log, false); }
        public static void AppendError(string Line) { Append(Line, EGraphOutputType.Error, MirrorGraphIssuesToConsole); }
        public static void AppendDebug(string Line) { Append(Line, EGraphOutputType.Debug, MirrorDebugToConsole); }

        static void Append(string Line, EGraphOutputType OutputType, bool MirrorToConsole)
        {
            CurrentOutput?.AppendLine(Line, OutputType);
            if (MirrorToConsole)
                Console.WriteLine(Line);
        }
    }

    // Evaluates a node from its Input node's value and returns the node's own value.
    public delegate object? NodeEvaluator(NodeBase Node, object? InputValue);

    public class NodeBase
    {
        public string Type { get; set; } = "";
        public string? Text { get; set; }
        public int? Input { get; set; }
        internal NodeEvaluator? Evaluate;

        public override string ToString() { return Type; }
    }

    public class DefaultNodeLibrary
    {
        public static DefaultNodeLibrary Instance = new DefaultNodeLibrary();
        internal static Dictionary<string, NodeEvaluator> Registered = new();
        internal Dictionary<string, NodeEvaluator> NodeTypes = new();

        public void Build()
        {
            NodeTypes = new Dictionary<string, NodeEvaluator>(Registered);
        }
    }

    public class ExecutionGraph
    {
        public List<NodeBase> Nodes = new();
    }

    public static class ExecutionGraphSerializer
    {
        public static bool Restore(Stream Input, ExecutionGraph Graph)
        {
            foreach (NodeBase Node in JsonSerializer.Deserialize<List<NodeBase>>(Input)!) {
                if (DefaultNodeLibrary.Instance.NodeTypes.TryGetValue(Node.Type, out Node.Evaluate) == false)
                    return false;
                Graph.Nodes.Add(Node);
            }
            return true;
        }
    }

    public class ExecutionGraphEvaluator
    {
        public delegate void EvaluationErrorEvent(string Error, NodeBase ErrorAtNode);
        public event EvaluationErrorEvent? OnEvaluationErrorEvent;
        public bool EnableDebugPrinting;
        ExecutionGraph Graph;

        public ExecutionGraphEvaluator(ExecutionGraph Graph) { this.Graph = Graph; }

        public void EvaluateGraph()
        {
            object?[] Values = new object?[Graph.Nodes.Count];
            for (int i = 0; i < Values.Length; ++i) {
                NodeBase Node = Graph.Nodes[i];
                if (EnableDebugPrinting && DebugManager.GlobalEnableGraphDebugging)
                    GlobalGraphOutput.AppendDebug($"Evaluating node {i} {Node}");
                try {
                    Values[i] = Node.Evaluate!(Node, Node.Input is int Index ? Values[Index] : null);
                }
                catch (Exception ex) {
                    OnEvaluationErrorEvent?.Invoke(ex.Message, Node);
                    return;
                }
            }
        }
    }
}

namespace Gradientspace.NodeGraph.Nodes
{
    public static class GSEnvironmentFunctions
    {
        public static string[] GlobalArguments = [];
    }

    public static class NodeGraphCoreLibrary
    {
        public static void Initialize()
        {
            DefaultNodeLibrary.Registered["GSGetEnvironmentArguments"] = (Node, InputValue) => GSEnvironmentFunctions.GlobalArguments;
            DefaultNodeLibrary.Registered["Print"] = (Node, InputValue) => {
                GlobalGraphOutput.AppendLog(InputValue is string[] Strings ? string.Join(" ", Strings) : Node.Text ?? "");
                return null;
            };
        }
    }
}

namespace Gradientspace.NodeGraph.Geometry
{
    public static class NodeGraphGeometryLibrary
    {
        public static void Initialize() { }
    }
}

namespace Gradientspace.NodeGraph.Image
{
    public static class NodeGraphImageLibrary
    {
        public static void Initialize() { }
    }
}
