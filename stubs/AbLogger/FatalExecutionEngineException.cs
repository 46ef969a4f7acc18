// Stand-in for the AbLogger library: the exception that marks a failure the engine cannot go on from.
using System;

namespace AbLogger
{
    public class FatalExecutionEngineException : Exception
    {
    }
}
