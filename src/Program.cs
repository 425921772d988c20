/*
 * Command-line runner that loads one node graph file and evaluates it, with output going to the
 * console. Main turns on debugging and console output first, then checks that the first argument
 * names an existing file. It stores any further arguments in
 * GSEnvironmentFunctions.GlobalArguments and initializes the node libraries. Only then does it
 * restore the graph and evaluate it with an error handler attached. ConsoleGraphOutput prints only
 * Log-type lines.
 */
using Gradientspace.NodeGraph;
using Gradientspace.NodeGraph.Geometry;
using Gradientspace.NodeGraph.Image;
using Gradientspace.NodeGraph.Nodes;

namespace GSGraphCL
{
    internal class Program
    {
        static void Main(string[] args)
        {
            DebugManager.GlobalEnableGraphDebugging = true;

            // Set before the argument checks so that the errors reported below go through this
            // output.
            GlobalGraphOutput.SetCurrentOutput( new ConsoleGraphOutput() );
            GlobalGraphOutput.MirrorDebugToConsole = true;
            GlobalGraphOutput.MirrorGraphIssuesToConsole = true;

            if (args.Length == 0) {
                GlobalGraphOutput.AppendError("No graph file specified");
                Environment.Exit(-1);
            }

            string GraphFile = args[0];
			if (File.Exists(GraphFile) == false) {
                GlobalGraphOutput.AppendError($"Graph file {GraphFile} does not exist");
				Environment.Exit(-1);
			}

            // collect all additional args for GSGetEnvironmentArguments
            if (args.Length > 1) {
                // For example, args {"g.json", "a", "b"} give {"a", "b"}. With only the graph
                // path, GlobalArguments is left untouched.
                string[] AdditionalGlobalArgs = new string[args.Length - 1];
                for (int i = 1; i < args.Length; ++i)
                    AdditionalGlobalArgs[i - 1] = args[i];   
                GSEnvironmentFunctions.GlobalArguments = AdditionalGlobalArgs;
            }

            // The three libraries are initialized and the default node library is built before the
            // graph file is restored below.
            NodeGraphCoreLibrary.Initialize();
            NodeGraphGeometryLibrary.Initialize();
            NodeGraphImageLibrary.Initialize();
            DefaultNodeLibrary.Instance.Build();


            ExecutionGraph GraphObj = new ExecutionGraph();

            ExecutionGraphEvaluator? Evaluator = null;

            try {
                using (FileStream GraphReadStream = File.OpenRead(GraphFile))
                {
                    // Restore fills GraphObj in place and signals failure by returning false.
                    // Exceptions, including a failure to open the file, land in the catch. Every
                    // failure path exits with -1.
                    if (ExecutionGraphSerializer.Restore(GraphReadStream, GraphObj) == false) {
                        GlobalGraphOutput.AppendError($"Error reading graph from {GraphFile}");
                        Environment.Exit(-1);
                    }
                    Evaluator = new ExecutionGraphEvaluator(GraphObj);
                    GlobalGraphOutput.AppendLog($"Loaded Graph from {GraphFile}");
                }
            }
            catch (Exception ex) {
                GlobalGraphOutput.AppendError($"Error loading Graph file {GraphFile} - {ex.Message}");
                Environment.Exit(-1);
            }
            

            // Reports each evaluation error together with the node where it occurred.
            ExecutionGraphEvaluator.EvaluationErrorEvent ErrorHandler = (string Error, NodeBase ErrorAtNode) => {
                GlobalGraphOutput.AppendError($"Error at Node {ErrorAtNode} - {Error}"); 
            };

            Evaluator.EnableDebugPrinting = true;
            Evaluator.OnEvaluationErrorEvent += ErrorHandler;
            Evaluator.EvaluateGraph();
        }
    }


    // Graph output that writes log text to the console.
    public class ConsoleGraphOutput : IGraphOutput
    {
        public void AppendLine(string Line, EGraphOutputType OutputType = EGraphOutputType.Log)
        {
            // Only Log lines reach the console, and every other output type is dropped.
            if (OutputType == EGraphOutputType.Log) {
                Console.WriteLine(Line);
                return;
            }

            // other output types are ignored
		}

        /// <summary>
        /// Has no effect: text already written to the console stays.
        /// </summary>
        public void Clear()
        {
        }
    }
}
